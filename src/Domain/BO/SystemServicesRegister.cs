using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>The single register of the system services (activation, deactivation, block of a card).</summary>
    public class SystemServicesRegister : RevisionEntity
    {
        public Service SystemActivationService { get; set; }

        public Service SystemDeactivationService { get; set; }

        public Service SystemBlockService { get; set; }
    }
}
