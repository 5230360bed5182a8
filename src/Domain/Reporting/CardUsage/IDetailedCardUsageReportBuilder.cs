/*
 * Builder contract for the detailed card usage report, filled through FillReport.
 */
namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    public interface IDetailedCardUsageReportBuilder : IReportBuilder<DetailedCardUsageReport>
    {
    }
}
