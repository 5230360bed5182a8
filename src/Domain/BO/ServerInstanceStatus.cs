/*
 * Whether a registered server is enabled or banned.
 */
namespace Brarovo.Card.Domain.BO
{
    public enum ServerInstanceStatus
    {
        Enabled,
        Banned
    }
}
