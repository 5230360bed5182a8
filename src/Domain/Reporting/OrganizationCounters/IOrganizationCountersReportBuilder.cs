namespace Brarovo.Card.Domain.Reporting.OrganizationCounters
{
    public interface IOrganizationCountersReportBuilder : IReportBuilder<OrganizationCountersReport>
    {
    }
}
