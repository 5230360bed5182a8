/*
 * States of a service request; only ABORTED makes it inactive.
 */
namespace Brarovo.Card.Domain.BO
{
    public enum ServiceRequestStatus
    {
        PROCESSED,
        ABORTED
    }
}
