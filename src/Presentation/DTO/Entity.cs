/*
 * Base for identified DTOs, carrying a Guid id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public abstract class Entity
    {
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Overrides call this first and append to the returned list, so it has to stay a fresh
        /// mutable list.
        /// </summary>
        public virtual IList<string> ValidateBeforeSave()
        {
            return new List<string>();
        }
    }
}
