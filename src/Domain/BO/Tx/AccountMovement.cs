using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO.Tx
{
    /// <summary>A change of an account made by a service request.</summary>
    public class AccountMovement : BaseEntity
    {
        public ServiceRequest Request { get; set; }

        public Account Account { get; set; }

        public decimal Amount { get; set; }
    }
}
