/*
 * One row of the card counters report: one counter of one card, with its numeric and text values.
 */
namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public class CardCountersItem : AbstractCardCountersItem
    {
        public string CounterTypeName { get; set; }

        public decimal Value { get; set; }

        public string TextValue { get; set; }
    }
}
