/*
 * The states of an ExternalServiceRequest's own processing, apart from its ServiceRequestStatus.
 */
namespace Brarovo.Card.Domain.BO
{
    public enum ExternalServiceRequestStatus
    {
        Queued,
        Processed,
        Failed
    }
}
