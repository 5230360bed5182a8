/*
 * Serializable accessor that adds an activity status, optional dates and an optional group to what
 * Processable carries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    /// <summary>
    /// KnownType lets a CardAccessor be sent wherever an Accessor is declared in a data contract.
    /// </summary>
    [KnownType(typeof(CardAccessor))]
    [DataContract]
    public class Accessor : Processable
    {
        [DataMember]
        public ActivityStatus Activity { get; set; }

        [DataMember]
        public DateTime? ActivationDate { get; set; }

        [DataMember]
        public DateTime? DeactivationDate { get; set; }

        [DataMember]
        public Guid? GroupId { get; set; }
    }
}
