/*
 * Fills the events report with one page of the events in the span, ordered by date.
 */
using System.Linq;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.Events;

namespace Brarovo.Card.Domain.Reporting.Events
{
    /// <summary>Events of the chosen codes in the span, ordered by date: one page and the total count.</summary>
    public class EventsReportBuilder : AbstractReportBuilder<EventsReport>, IEventsReportBuilder
    {
        public EventsReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(EventsReport report)
        {
            var from = report.DateFrom;
            var end = Util.EndOfSpan(report.DateTo);
            // The date range is applied in the query, while the code filter runs in memory after
            // ToList; a null or empty EventCodes keeps every event.
            var events = Query<Event>()
                .Where(e => e.Date >= from && e.Date <= end)
                .ToList()
                .Where(e => report.EventCodes == null || report.EventCodes.Count == 0 || report.EventCodes.Contains(e.TypeCode))
                .OrderBy(e => e.Date)
                .ToList();

            // Counted before paging, so it covers all events that match.
            report.TotalCount = events.Count;
            // PageNum is zero-based and negative values count as 0. For example, PageSize 20 with
            // PageNum 2 skips 40 events. A PageSize of 0 or less returns every event.
            report.Items = report.PageSize > 0
                ? events.Skip(System.Math.Max(report.PageNum, 0) * report.PageSize).Take(report.PageSize).ToList()
                : events;
        }
    }
}
