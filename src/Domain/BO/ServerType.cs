/*
 * The role of a server instance: the main server or a POS server.
 */
namespace Brarovo.Card.Domain.BO
{
    public enum ServerType
    {
        MAIN,
        POS
    }
}
