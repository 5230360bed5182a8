/*
 * Parameters and results of the events report: code filter, span and paging input, plus the total
 * count and the page of events that the builder sets.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.Events;

namespace Brarovo.Card.Domain.Reporting.Events
{
    public class EventsReport
    {
        public List<int> EventCodes { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public int PageSize { get; set; }

        public int PageNum { get; set; }

        public int TotalCount { get; set; }

        public List<Event> Items { get; set; }
    }
}
