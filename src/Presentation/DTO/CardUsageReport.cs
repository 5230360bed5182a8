/*
 * Card usage report over a date range, filtered by accessor group ids, whose rows give a card's
 * id, number and external id with a usage count and a summed value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class CardUsageReport
    {
        [DataMember]
        public DateTime DateFrom { get; set; }

        [DataMember]
        public DateTime DateTo { get; set; }

        [DataMember]
        public List<Guid> AccessorGroups { get; set; }

        [DataMember]
        public bool IncludeDeletedCards { get; set; }

        /// <summary>
        /// Unlike the usage-counts rows, these rows carry no service name.
        /// </summary>
        [DataMember]
        public List<CardUsageItem> Items { get; set; }
    }

    [DataContract]
    public class CardUsageItem
    {
        [DataMember]
        public Guid CardId { get; set; }

        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string ExternalId { get; set; }

        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public decimal Sum { get; set; }
    }
}
