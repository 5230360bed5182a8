/*
 * Detailed card usage report where the request gives a date range, accessor group ids and a
 * deleted-cards flag, and each row describes one request on one card with its date, service, value
 * and status.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class DetailedCardUsageReport
    {
        [DataMember]
        public DateTime DateFrom { get; set; }

        [DataMember]
        public DateTime DateTo { get; set; }

        [DataMember]
        public List<Guid> AccessorGroups { get; set; }

        [DataMember]
        public bool IncludeDeletedCards { get; set; }

        [DataMember]
        public List<DetailedCardUsageItem> Items { get; set; }
    }

    [DataContract]
    public class DetailedCardUsageItem
    {
        [DataMember]
        public Guid CardId { get; set; }

        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string ExternalId { get; set; }

        /// <summary>
        /// RequestId ties a row to a single request, whereas the aggregate usage rows carry counts
        /// instead.
        /// </summary>
        [DataMember]
        public Guid RequestId { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public decimal Value { get; set; }

        [DataMember]
        public ServiceRequestStatus Status { get; set; }
    }
}
