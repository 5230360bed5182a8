/*
 * Account entity with optional owner and type ids, a decimal value and its own list of counters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class Account : Entity
    {
        [DataMember]
        public Guid? OwnerId { get; set; }

        [DataMember]
        public Guid? TypeId { get; set; }

        [DataMember]
        public decimal Value { get; set; }

        [DataMember]
        public List<Counter> Counters { get; set; }
    }
}
