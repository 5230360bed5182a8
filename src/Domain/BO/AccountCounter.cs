namespace Brarovo.Card.Domain.BO
{
    /// <summary>A counter of an account.</summary>
    public class AccountCounter : AbstractCounter
    {
        public Account Owner { get; set; }
    }
}
