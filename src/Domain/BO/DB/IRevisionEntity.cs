/*
 * An entity that also carries a revision number.
 */
namespace Brarovo.Card.Domain.BO.DB
{
    public interface IRevisionEntity : IEntity
    {
        long Revision { get; set; }
    }
}
