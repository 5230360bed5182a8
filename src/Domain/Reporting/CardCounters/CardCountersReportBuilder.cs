/*
 * Fills the card counters report by taking the filtered cards from GetCards, ordered by number.
 * Each card is expanded into one row per active counter whose type matches CounterTypes. The rows
 * of one card stay together and are sorted by counter type name.
 */
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    /// <summary>A row per card of the chosen types and counter of the chosen counter types.</summary>
    public class CardCountersReportBuilder : AbstractReportBuilder<CardCountersReport>, ICardCountersReportBuilder
    {
        public CardCountersReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(CardCountersReport report)
        {
            // Counters with no Type are dropped before Matches, because each row reads the type's
            // Id and Name. An empty CounterTypes keeps every typed counter, and Value comes from
            // GetValidatedValue.
            report.Items = GetCards(report.AccessorGroups, report.IncludeDeletedCards)
                .SelectMany(card => card.GetActiveCounters()
                    .Where(counter => counter.Type != null && Matches(report.CounterTypes, counter.Type.Id))
                    .OrderBy(counter => counter.Type.Name)
                    .Select(counter => new CardCountersItem
                        {
                            CardId = card.Id,
                            CardNumber = card.Number,
                            ExternalId = card.ExternalId,
                            CounterTypeName = counter.Type.Name,
                            Value = counter.GetValidatedValue(),
                            TextValue = counter.TextValue
                        }))
                .ToList();
        }
    }
}
