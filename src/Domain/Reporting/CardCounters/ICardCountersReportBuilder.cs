/*
 * Builder contract for the card counters report, filled through FillReport.
 */
namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public interface ICardCountersReportBuilder : IReportBuilder<CardCountersReport>
    {
    }
}
