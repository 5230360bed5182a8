namespace Brarovo.Card.Domain.Reporting.SoldCards
{
    public class SoldCardsItem
    {
        public string AccessorGroupName { get; set; }

        public int Count { get; set; }
    }
}
