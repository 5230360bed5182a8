/*
 * One row of the card operation turnover report: a card and a service, with the count and total
 * value of the requests.
 */
namespace Brarovo.Card.Domain.Reporting.CardOperationTurnover
{
    public class CardOperationTurnoverItem
    {
        public string CardNumber { get; set; }

        public string ExternalId { get; set; }

        public string ServiceName { get; set; }

        public int Count { get; set; }

        public decimal Sum { get; set; }
    }
}
