namespace Brarovo.Card.Domain.Reporting
{
    public interface IReportBuilder<in TReport>
    {
        void FillReport(TReport report);
    }
}
