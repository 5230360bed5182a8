/*
 * Activity states of an accessor, held in Accessor.Activity.
 */
namespace Brarovo.Card.Domain.BO
{
    public enum ActivityStatus
    {
        ACTIVE,
        SUSPENDED,
        NEW,
        NOT_DEFINED,
        NOT_ACTIVE
    }
}
