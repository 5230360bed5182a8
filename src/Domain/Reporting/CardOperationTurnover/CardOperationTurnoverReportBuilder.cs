/*
 * Fills the card operation turnover report from the active requests in the span. Each request is
 * paired with its card and organization, filtered, and then grouped by card and service into a
 * count and a sum.
 */
using System;
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardOperationTurnover
{
    /// <summary>Per card and service: count and sum of the requests in the span, with the filters.</summary>
    public class CardOperationTurnoverReportBuilder
        : AbstractReportBuilder<CardOperationTurnoverReport>, ICardOperationTurnoverReportBuilder
    {
        public CardOperationTurnoverReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(CardOperationTurnoverReport report)
        {
            // IsCardIncluded runs first and rejects rows with no card, so row.Card.Id is only read
            // for non-null cards. Requests with no Service are dropped before their Id is read.
            // Groups key on the card and service entities, and the rows are sorted by card number,
            // then service name.
            report.Items = GetActiveRequests(report.From, report.To)
                .Select(request => new { Request = request, Card = GetCard(request), Organization = GetOrganization(request) })
                .Where(row => IsCardIncluded(row.Card, report.CardTypesFilter, report.IncludeDeletedCards)
                    && Matches(report.CardsFilter, row.Card.Id)
                    && row.Request.Service != null
                    && Matches(report.ServicesFilter, row.Request.Service.Id)
                    && Matches(report.OrganizationsFilter, row.Organization == null ? null : (Guid?)row.Organization.Id))
                .GroupBy(row => new { row.Card, row.Request.Service })
                .Select(group => new CardOperationTurnoverItem
                    {
                        CardNumber = group.Key.Card.Number,
                        ExternalId = group.Key.Card.ExternalId,
                        ServiceName = group.Key.Service.Name,
                        Count = group.Count(),
                        Sum = group.Sum(row => row.Request.Value)
                    })
                .OrderBy(item => item.CardNumber)
                .ThenBy(item => item.ServiceName)
                .ToList();
        }
    }
}
