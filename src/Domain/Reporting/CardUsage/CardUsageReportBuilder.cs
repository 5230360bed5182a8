/*
 * Fills the card usage report by grouping the active requests of the span by card. Requests with
 * no card, with a card outside the chosen groups, or with a deleted card unless asked, are dropped
 * first.
 */
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    /// <summary>Per card of the chosen types: count and sum of its requests in the span.</summary>
    public class CardUsageReportBuilder : AbstractReportBuilder<CardUsageReport>, ICardUsageReportBuilder
    {
        public CardUsageReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(CardUsageReport report)
        {
            // Only cards with at least one request get a row. The groups are ordered by card
            // number, and Sum adds the request Values.
            report.Items = GetActiveRequests(report.DateFrom, report.DateTo)
                .Select(request => new { Request = request, Card = GetCard(request) })
                .Where(pair => IsCardIncluded(pair.Card, report.AccessorGroups, report.IncludeDeletedCards))
                .GroupBy(pair => pair.Card)
                .OrderBy(group => group.Key.Number)
                .Select(group => new CardUsageItem
                    {
                        CardId = group.Key.Id,
                        CardNumber = group.Key.Number,
                        ExternalId = group.Key.ExternalId,
                        Count = group.Count(),
                        Sum = group.Sum(pair => pair.Request.Value)
                    })
                .ToList();
        }
    }
}
