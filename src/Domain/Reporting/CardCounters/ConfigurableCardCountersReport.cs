/*
 * Configurable counters report whose value columns follow the counter types in CounterTypes.
 */
namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public class ConfigurableCardCountersReport : AbstractCardCountersReport<ConfigurableCardCountersItem>
    {
    }
}
