/*
 * Serializable sold-cards report used as both request and result: the caller fills accessor
 * groups, a date range and whether deleted cards count, and the report returns items that pair an
 * accessor group name with a count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class SoldCardsReport
    {
        [DataMember]
        public List<Guid> AccessorGroups { get; set; }

        [DataMember]
        public DateTime DateFrom { get; set; }

        [DataMember]
        public DateTime DateTo { get; set; }

        [DataMember]
        public bool IncludeDeletedCards { get; set; }

        [DataMember]
        public List<SoldCardsItem> Items { get; set; }
    }

    [DataContract]
    public class SoldCardsItem
    {
        [DataMember]
        public string AccessorGroupName { get; set; }

        [DataMember]
        public int Count { get; set; }
    }
}
