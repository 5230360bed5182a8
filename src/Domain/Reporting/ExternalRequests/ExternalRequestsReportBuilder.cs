using System.Linq;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.ExternalRequests
{
    /// <summary>Failed external requests in the span, ordered by date.</summary>
    public class ExternalRequestsReportBuilder : AbstractReportBuilder<ExternalRequestsReport>, IExternalRequestsReportBuilder
    {
        public ExternalRequestsReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(ExternalRequestsReport report)
        {
            var from = report.DateFrom;
            var end = Util.EndOfSpan(report.DateTo);
            report.Items = Query<ExternalServiceRequest>()
                .Where(request => request.Status == ExternalServiceRequestStatus.Failed && request.Date >= from && request.Date <= end)
                .OrderBy(request => request.Date)
                .ToList();
        }
    }
}
