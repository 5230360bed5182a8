/*
 * Parameters and rows of the card usage counts report; a null or empty AccessorGroups or Services
 * list means no filtering on it.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.CardUsageCounts
{
    public class CardUsageCountsReport
    {
        public List<Guid> AccessorGroups { get; set; }

        public List<Guid> Services { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public bool IncludeDeletedCards { get; set; }

        public List<CardUsageCountsItem> Items { get; set; }
    }
}
