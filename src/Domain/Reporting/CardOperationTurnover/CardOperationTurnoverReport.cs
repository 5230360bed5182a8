/*
 * Parameters and result rows of the card operation turnover report.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.CardOperationTurnover
{
    /// <summary>Per card and service: count and sum of the requests.</summary>
    public class CardOperationTurnoverReport
    {
        /// <summary>
        /// The span is fixed at construction. The four filter lists start empty, which Matches
        /// treats as no filtering; their setters are private, so callers fill them by adding ids.
        /// </summary>
        public CardOperationTurnoverReport(DateTime from, DateTime to)
        {
            From = from;
            To = to;
            ServicesFilter = new List<Guid>();
            CardTypesFilter = new List<Guid>();
            OrganizationsFilter = new List<Guid>();
            CardsFilter = new List<Guid>();
        }

        public DateTime From { get; private set; }

        public DateTime To { get; private set; }

        public List<Guid> ServicesFilter { get; private set; }

        public List<Guid> CardTypesFilter { get; private set; }

        public List<Guid> OrganizationsFilter { get; private set; }

        public List<Guid> CardsFilter { get; private set; }

        public bool IncludeDeletedCards { get; set; }

        public List<CardOperationTurnoverItem> Items { get; set; }
    }
}
