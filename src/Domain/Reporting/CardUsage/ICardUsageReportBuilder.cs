/*
 * Builder contract for the card usage report, filled through FillReport.
 */
namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    public interface ICardUsageReportBuilder : IReportBuilder<CardUsageReport>
    {
    }
}
