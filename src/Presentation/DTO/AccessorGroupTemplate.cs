/*
 * Group template entity with an active flag and the ids of the account types and counter types it
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class AccessorGroupTemplate : Entity
    {
        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public List<Guid> AccountTypeIds { get; set; }

        [DataMember]
        public List<Guid> CounterTypeIds { get; set; }
    }
}
