/*
 * Counter entity holding an optional type id, a decimal value, a text value, an optional
 * last-change date and a code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class Counter : Entity
    {
        [DataMember]
        public Guid? TypeId { get; set; }

        [DataMember]
        public decimal Value { get; set; }

        [DataMember]
        public string TextValue { get; set; }

        [DataMember]
        public DateTime? LastChangeDate { get; set; }

        [DataMember]
        public string Code { get; set; }
    }
}
