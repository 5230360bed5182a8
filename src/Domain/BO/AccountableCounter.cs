namespace Brarovo.Card.Domain.BO
{
    /// <summary>A counter of an organization or an accessor.</summary>
    public class AccountableCounter : AbstractCounter
    {
        public Accountable Owner { get; set; }
    }
}
