/*
 * Fills the card usage counts report by counting the active requests of the span for each card and
 * service, after the card and service filters.
 */
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardUsageCounts
{
    /// <summary>Per card of the chosen types and chosen service: the number of uses in the span.</summary>
    public class CardUsageCountsReportBuilder : AbstractReportBuilder<CardUsageCountsReport>, ICardUsageCountsReportBuilder
    {
        public CardUsageCountsReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(CardUsageCountsReport report)
        {
            // IsCardIncluded rejects rows with no card, and rows with no Service are dropped
            // before its Id is read. Only card and service pairs that were used get a row, sorted
            // by card number, then service name; for example, three uses give Count 3.
            report.Items = GetActiveRequests(report.DateFrom, report.DateTo)
                .Select(request => new { Request = request, Card = GetCard(request) })
                .Where(row => IsCardIncluded(row.Card, report.AccessorGroups, report.IncludeDeletedCards)
                    && row.Request.Service != null
                    && Matches(report.Services, row.Request.Service.Id))
                .GroupBy(row => new { row.Card, row.Request.Service })
                .Select(group => new CardUsageCountsItem
                    {
                        CardNumber = group.Key.Card.Number,
                        ExternalId = group.Key.Card.ExternalId,
                        ServiceName = group.Key.Service.Name,
                        Count = group.Count()
                    })
                .OrderBy(item => item.CardNumber)
                .ThenBy(item => item.ServiceName)
                .ToList();
        }
    }
}
