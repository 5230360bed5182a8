namespace Brarovo.Card.Domain.Reporting.Visits
{
    public interface IVisitsReportBuilder : IReportBuilder<VisitsReport>
    {
    }
}
