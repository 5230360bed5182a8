/*
 * Fills the card turnover report in two passes. First, the filtered active requests of the span
 * are grouped by service and, when asked, by card and organization. Then, when grouping by card
 * without ShowOnlyUsedCards, each matching card absent from the requests is added as a zero row.
 * The combined list is sorted at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardTurnover
{
    /// <summary>
    /// Value of the card requests summed per service, split by card and/or organization when asked; grouped by
    /// cards and not only used cards, the unused cards of the chosen types give rows with 0.
    /// </summary>
    public class CardTurnoverReportBuilder : AbstractReportBuilder<CardTurnoverReport>, ICardTurnoverReportBuilder
    {
        public CardTurnoverReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(CardTurnoverReport report)
        {
            // Materialized because the rows feed both the grouping and the set of used cards. Rows
            // with no card fail IsCardIncluded, and the organization comes from the request or
            // else from the card's owner.
            var rows = GetActiveRequests(report.From, report.To)
                .Select(request => new { Request = request, Card = GetCard(request), Organization = GetOrganization(request) })
                .Where(row => IsCardIncluded(row.Card, report.CardTypesFilter, report.IncludeDeletedCards)
                    && row.Request.Service != null
                    && Matches(report.ServicesFilter, row.Request.Service.Id)
                    && Matches(report.OrganizationsFilter, row.Organization == null ? null : (System.Guid?)row.Organization.Id))
                .ToList();

            var items = rows
                .GroupBy(row => new
                    {
                        row.Request.Service,
                        Card = report.GroupByCards ? row.Card : null,
                        Organization = report.GroupByOrganizations ? row.Organization : null
                    })
                .Select(group => new CardTurnoverItem
                    {
                        ServiceName = group.Key.Service.Name,
                        CardNumber = group.Key.Card == null ? null : group.Key.Card.Number,
                        OrganizationName = group.Key.Organization == null ? null : group.Key.Organization.Name,
                        Count = group.Count(),
                        Sum = group.Sum(row => row.Request.Value)
                    })
                .ToList();

            if (report.GroupByCards && !report.ShowOnlyUsedCards)
            {
                // A card counts as used if any filtered request has it, so it gets no zero row
                // even for the services it never used.
                var used = new HashSet<CardAccessor>(rows.Select(row => row.Card));
                // Unused cards pass the same type and deleted filters; the organization filter is
                // checked against the owner's organization, because there is no request to take it
                // from.
                foreach (var card in GetCards(report.CardTypesFilter, report.IncludeDeletedCards).Where(card => !used.Contains(card)))
                {
                    var organization = card.Owner == null ? null : card.Owner.Organization;
                    if (!Matches(report.OrganizationsFilter, organization == null ? null : (System.Guid?)organization.Id))
                    {
                        continue;
                    }
                    // The added row has a null ServiceName, Count 0 and Sum 0; null strings sort
                    // first, so these rows come before the service rows.
                    items.Add(new CardTurnoverItem
                        {
                            CardNumber = card.Number,
                            OrganizationName = report.GroupByOrganizations && organization != null ? organization.Name : null
                        });
                }
            }

            report.Items = items
                .OrderBy(item => item.ServiceName)
                .ThenBy(item => item.CardNumber)
                .ThenBy(item => item.OrganizationName)
                .ToList();
        }
    }
}
