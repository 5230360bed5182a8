/*
 * One row of the usage counts report: how many times a card used a service.
 */
namespace Brarovo.Card.Domain.Reporting.CardUsageCounts
{
    public class CardUsageCountsItem
    {
        public string CardNumber { get; set; }

        public string ExternalId { get; set; }

        public string ServiceName { get; set; }

        public int Count { get; set; }
    }
}
