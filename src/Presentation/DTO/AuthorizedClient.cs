/*
 * Flat description of an authorized client with no Guid id: identity strings, an activation flag
 * and state, counter values keyed by string, and the services still available.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class AuthorizedClient
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string AccessorNumber { get; set; }

        [DataMember]
        public string AccessorType { get; set; }

        [DataMember]
        public bool Activated { get; set; }

        [DataMember]
        public DateTime? DeactivationDate { get; set; }

        /// <summary>
        /// Kept separate from the bool Activated; an unset State reads as NOT_DEFINED, its first
        /// member.
        /// </summary>
        [DataMember]
        public AuthorizedActivityStatus State { get; set; }

        [DataMember]
        public Dictionary<string, decimal> CounterValues { get; set; }

        [DataMember]
        public List<AuthorizedService> AvailableServices { get; set; }
    }
}
