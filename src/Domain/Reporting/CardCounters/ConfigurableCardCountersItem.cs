/*
 * Row of the configurable report: one card with a value for each chosen counter type.
 */
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public class ConfigurableCardCountersItem : AbstractCardCountersItem
    {
        public List<decimal?> Values { get; set; }
    }
}
