/*
 * Entity with an external id, accounts and counters that organizations and accessors share.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    /// <summary>
    /// The three KnownType entries let derived objects deserialize wherever Processable is
    /// declared.
    /// </summary>
    [KnownType(typeof(Organization))]
    [KnownType(typeof(Accessor))]
    [KnownType(typeof(CardAccessor))]
    [DataContract]
    public class Processable : Entity
    {
        [DataMember]
        public string ExternalId { get; set; }

        [DataMember]
        public List<Account> Accounts { get; set; }

        [DataMember]
        public List<Counter> Counters { get; set; }
    }
}
