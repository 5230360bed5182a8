/*
 * Event entity with a date, an integer type code, text, and optional organization and accessor
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class Event : Entity
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public int TypeCode { get; set; }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public Guid? OrganizationId { get; set; }

        [DataMember]
        public Guid? AccessorId { get; set; }
    }
}
