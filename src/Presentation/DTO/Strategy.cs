/*
 * Serializable strategy entity with an optional account type, a decimal coefficient, and flags
 * marking it as financial and as active.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class Strategy : Entity
    {
        [DataMember]
        public Guid? AccountTypeId { get; set; }

        [DataMember]
        public decimal Coefficient { get; set; }

        [DataMember]
        public bool IsFinancial { get; set; }

        [DataMember]
        public bool IsActive { get; set; }
    }
}
