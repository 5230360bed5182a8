/*
 * Filters and rows shared by the card counter reports; a null or empty list applies no filter.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public abstract class AbstractCardCountersReport<TItem>
        where TItem : AbstractCardCountersItem
    {
        public List<Guid> AccessorGroups { get; set; }

        public List<Guid> CounterTypes { get; set; }

        public bool IncludeDeletedCards { get; set; }

        public List<TItem> Items { get; set; }
    }
}
