using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.OperationsList
{
    /// <summary>Every request in the span, aborted ones too, with its status.</summary>
    public class OperationsListReportBuilder : AbstractReportBuilder<OperationsListReport>, IOperationsListReportBuilder
    {
        public OperationsListReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(OperationsListReport report)
        {
            report.Items = GetRequests(report.DateFrom, report.DateTo)
                .Select(request => new { Request = request, Card = GetCard(request), Organization = GetOrganization(request) })
                .Where(row => row.Card == null || report.IncludeDeletedCards || !row.Card.IsDeleted)
                .Select(row => new OperationsListItem
                    {
                        RequestId = row.Request.Id,
                        Date = row.Request.Date,
                        ServiceName = GetServiceName(row.Request),
                        CardNumber = row.Card == null ? null : row.Card.Number,
                        ExternalId = row.Card == null ? null : row.Card.ExternalId,
                        OrganizationName = row.Organization == null ? null : row.Organization.Name,
                        Value = row.Request.Value,
                        Status = row.Request.Status
                    })
                .ToList();
        }
    }
}
