/*
 * Shared data contract for card-counter reports: filter lists and a deleted-cards flag sit beside
 * the Items rows, and the TItem constraint makes every row carry a card's id, number and external
 * id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public abstract class AbstractCardCountersReport<TItem> where TItem : AbstractCardCountersItem
    {
        [DataMember]
        public List<Guid> AccessorGroups { get; set; }

        [DataMember]
        public List<Guid> CounterTypes { get; set; }

        [DataMember]
        public bool IncludeDeletedCards { get; set; }

        [DataMember]
        public List<TItem> Items { get; set; }
    }

    [DataContract]
    public abstract class AbstractCardCountersItem
    {
        [DataMember]
        public Guid CardId { get; set; }

        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string ExternalId { get; set; }
    }
}
