using System;

namespace Brarovo.Card.Domain.Reporting.OrganizationCounters
{
    public class OrganizationCountersItem
    {
        public Guid OrganizationId { get; set; }

        public string OrganizationName { get; set; }

        public string CounterTypeName { get; set; }

        public decimal Value { get; set; }
    }
}
