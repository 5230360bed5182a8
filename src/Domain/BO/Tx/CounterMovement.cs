using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO.Tx
{
    /// <summary>A change of a counter made by a service request.</summary>
    public class CounterMovement : BaseEntity
    {
        public ServiceRequest Request { get; set; }

        public AbstractCounter Counter { get; set; }

        public decimal Amount { get; set; }
    }
}
