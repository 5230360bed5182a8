/*
 * Card counters report with one row per counter of each card.
 */
namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public class CardCountersReport : AbstractCardCountersReport<CardCountersItem>
    {
    }
}
