/*
 * Span, card group filter and result rows of the detailed card usage report.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    public class DetailedCardUsageReport
    {
        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public List<Guid> AccessorGroups { get; set; }

        public bool IncludeDeletedCards { get; set; }

        public List<DetailedCardUsageItem> Items { get; set; }
    }
}
