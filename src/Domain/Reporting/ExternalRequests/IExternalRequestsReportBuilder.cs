namespace Brarovo.Card.Domain.Reporting.ExternalRequests
{
    public interface IExternalRequestsReportBuilder : IReportBuilder<ExternalRequestsReport>
    {
    }
}
