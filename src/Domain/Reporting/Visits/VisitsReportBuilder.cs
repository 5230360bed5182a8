using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.Visits
{
    /// <summary>
    /// Per card of the chosen types: a use of the "came" service and the next use of the "left" service make a
    /// visit; a "came" without a "left" gives a visit with no left date, a "left" without a "came" nothing.
    /// </summary>
    public class VisitsReportBuilder : AbstractReportBuilder<VisitsReport>, IVisitsReportBuilder
    {
        public VisitsReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(VisitsReport report)
        {
            var items = new List<VisitsItem>();
            var byCard = GetActiveRequests(report.DateFrom, report.DateTo)
                .Select(request => new { Request = request, Card = GetCard(request) })
                .Where(row => IsCardIncluded(row.Card, report.AccessorGroups, report.IncludeDeletedCards)
                    && row.Request.Service != null)
                .GroupBy(row => row.Card)
                .OrderBy(group => group.Key.Number);

            foreach (var group in byCard)
            {
                VisitsItem open = null;
                foreach (var request in group.Select(row => row.Request))
                {
                    string externalId = request.Service.ExternalId;
                    if (externalId == null)
                    {
                        continue;
                    }
                    if (externalId == report.CameServiceExternalId)
                    {
                        open = new VisitsItem { CardNumber = group.Key.Number, ExternalId = group.Key.ExternalId, CameDate = request.Date };
                        items.Add(open);
                    }
                    else if (externalId == report.LeftServiceExternalId && open != null)
                    {
                        open.LeftDate = request.Date;
                        open = null;
                    }
                }
            }

            report.Items = items;
        }
    }
}
