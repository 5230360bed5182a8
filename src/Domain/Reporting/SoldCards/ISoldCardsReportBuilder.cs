namespace Brarovo.Card.Domain.Reporting.SoldCards
{
    public interface ISoldCardsReportBuilder : IReportBuilder<SoldCardsReport>
    {
    }
}
