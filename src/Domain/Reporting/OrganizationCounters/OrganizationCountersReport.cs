using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.OrganizationCounters
{
    public class OrganizationCountersReport
    {
        public List<Guid> CounterTypes { get; set; }

        public List<OrganizationCountersItem> Items { get; set; }
    }
}
