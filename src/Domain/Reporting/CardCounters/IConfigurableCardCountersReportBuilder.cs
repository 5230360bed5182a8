/*
 * Builder contract for the configurable card counters report, filled through FillReport.
 */
namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public interface IConfigurableCardCountersReportBuilder : IReportBuilder<ConfigurableCardCountersReport>
    {
    }
}
