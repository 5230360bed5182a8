namespace Brarovo.Card.Domain.Reporting.Events
{
    public interface IEventsReportBuilder : IReportBuilder<EventsReport>
    {
    }
}
