using System.Linq;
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
            var upper = report.DateTo.Date.AddDays(1);
            var events = Query<Event>()
                .Where(e => e.Date >= from && e.Date <= upper)
                .ToList()
                .Where(e => IsInSpan(e.Date, report.DateFrom, report.DateTo))
                .Where(e => report.EventCodes == null || report.EventCodes.Count == 0 || report.EventCodes.Contains(e.TypeCode))
                .OrderBy(e => e.Date)
                .ToList();

            report.TotalCount = events.Count;
            report.Items = report.PageSize > 0
                ? events.Skip(System.Math.Max(report.PageNum, 0) * report.PageSize).Take(report.PageSize).ToList()
                : events;
        }
    }
}
