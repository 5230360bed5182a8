/*
 * One row of the card usage report: a card with the count and total value of its requests.
 */
using System;

namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    public class CardUsageItem
    {
        public Guid CardId { get; set; }

        public string CardNumber { get; set; }

        public string ExternalId { get; set; }

        public int Count { get; set; }

        public decimal Sum { get; set; }
    }
}
