/*
 * Carries the parameters and result rows of the card turnover report: the span, three id filters
 * that start empty, grouping and card flags, and the items.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.Reporting.CardTurnover;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>Card turnover report: value summed per service, split by card and/or organization when asked.</summary>
    public class CardTurnoverReport
    {
        public CardTurnoverReport(DateTime from, DateTime to)
        {
            From = from;
            To = to;
            ServicesFilter = new List<Guid>();
            CardTypesFilter = new List<Guid>();
            OrganizationsFilter = new List<Guid>();
        }

        public DateTime From { get; private set; }

        public DateTime To { get; private set; }

        public List<Guid> ServicesFilter { get; private set; }

        public List<Guid> CardTypesFilter { get; private set; }

        public List<Guid> OrganizationsFilter { get; private set; }

        public bool ShowOnlyUsedCards { get; set; }

        public bool GroupByCards { get; set; }

        public bool GroupByOrganizations { get; set; }

        public bool IncludeDeletedCards { get; set; }

        /// <summary>
        /// The constructor does not set Items, so it stays null until the report is filled.
        /// </summary>
        public List<CardTurnoverItem> Items { get; set; }
    }
}
