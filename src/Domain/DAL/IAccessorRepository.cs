using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IAccessorRepository : IRepository<Accessor>
    {
        /// <summary>The active card with this track, else any one not deleted; DataAccessException when none.</summary>
        Accessor GetFirstActiveOrNotDeletedByExternalId(string externalId);
    }
}
