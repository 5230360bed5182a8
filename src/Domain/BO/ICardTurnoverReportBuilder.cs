/*
 * Marker interface: an IReportBuilder of CardTurnoverReport with no members of its own.
 */
using Brarovo.Card.Domain.Reporting;

namespace Brarovo.Card.Domain.BO
{
    public interface ICardTurnoverReportBuilder : IReportBuilder<CardTurnoverReport>
    {
    }
}
