namespace Brarovo.Card.Domain.Reporting.CardUsageCounts
{
    public interface ICardUsageCountsReportBuilder : IReportBuilder<CardUsageCountsReport>
    {
    }
}
