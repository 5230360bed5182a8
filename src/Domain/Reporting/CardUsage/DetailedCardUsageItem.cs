/*
 * One row of the detailed card usage report: a single request of a card, with its date, service
 * name (null when there is no service), value and status.
 */
using System;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    public class DetailedCardUsageItem
    {
        public Guid CardId { get; set; }

        public string CardNumber { get; set; }

        public string ExternalId { get; set; }

        public Guid RequestId { get; set; }

        public DateTime Date { get; set; }

        public string ServiceName { get; set; }

        public decimal Value { get; set; }

        public ServiceRequestStatus Status { get; set; }
    }
}
