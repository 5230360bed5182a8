/*
 * One row of the card turnover report; the card and organization names stay null when that split
 * is off.
 */
namespace Brarovo.Card.Domain.Reporting.CardTurnover
{
    public class CardTurnoverItem
    {
        public string ServiceName { get; set; }

        public string CardNumber { get; set; }

        public string OrganizationName { get; set; }

        public int Count { get; set; }

        public decimal Sum { get; set; }
    }
}
