/*
 * Fills the detailed card usage report with one row per active request in the span whose card
 * passes the group and deleted filters.
 */
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    /// <summary>One row per request of a card of the chosen types in the span.</summary>
    public class DetailedCardUsageReportBuilder : AbstractReportBuilder<DetailedCardUsageReport>, IDetailedCardUsageReportBuilder
    {
        public DetailedCardUsageReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(DetailedCardUsageReport report)
        {
            // Rows keep the request order from GetRequests, which is date then OrderIndex, with no
            // grouping. Requests without a service still appear, with a null ServiceName, through
            // GetServiceName. Requests that fail IsActive are already excluded.
            report.Items = GetActiveRequests(report.DateFrom, report.DateTo)
                .Select(request => new { Request = request, Card = GetCard(request) })
                .Where(pair => IsCardIncluded(pair.Card, report.AccessorGroups, report.IncludeDeletedCards))
                .Select(pair => new DetailedCardUsageItem
                    {
                        CardId = pair.Card.Id,
                        CardNumber = pair.Card.Number,
                        ExternalId = pair.Card.ExternalId,
                        RequestId = pair.Request.Id,
                        Date = pair.Request.Date,
                        ServiceName = GetServiceName(pair.Request),
                        Value = pair.Request.Value,
                        Status = pair.Request.Status
                    })
                .ToList();
        }
    }
}
