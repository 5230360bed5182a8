/*
 * Builder contract for the card operation turnover report, filled through FillReport.
 */
namespace Brarovo.Card.Domain.Reporting.CardOperationTurnover
{
    public interface ICardOperationTurnoverReportBuilder : IReportBuilder<CardOperationTurnoverReport>
    {
    }
}
