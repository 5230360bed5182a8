/*
 * Operations list for a date range, optionally including deleted cards, whose rows each describe
 * one request by its date, service, card number and external id, organization, value and status.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class OperationsListReport
    {
        [DataMember]
        public DateTime DateFrom { get; set; }

        [DataMember]
        public DateTime DateTo { get; set; }

        [DataMember]
        public bool IncludeDeletedCards { get; set; }

        [DataMember]
        public List<OperationsListItem> Items { get; set; }
    }

    [DataContract]
    public class OperationsListItem
    {
        [DataMember]
        public Guid RequestId { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string ServiceName { get; set; }

        /// <summary>
        /// Rows name the card, service and organization as text rather than by ids.
        /// </summary>
        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string ExternalId { get; set; }

        [DataMember]
        public string OrganizationName { get; set; }

        [DataMember]
        public decimal Value { get; set; }

        [DataMember]
        public ServiceRequestStatus Status { get; set; }
    }
}
