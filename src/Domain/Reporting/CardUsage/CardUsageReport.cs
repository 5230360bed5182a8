/*
 * Span, card group filter and result rows of the card usage report; a null or empty AccessorGroups
 * selects every group.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.CardUsage
{
    public class CardUsageReport
    {
        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public List<Guid> AccessorGroups { get; set; }

        public bool IncludeDeletedCards { get; set; }

        public List<CardUsageItem> Items { get; set; }
    }
}
