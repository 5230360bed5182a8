/*
 * Finds an accessor by external id among rows not marked deleted. An ACTIVE one is preferred;
 * otherwise the first row found is returned, and none found throws DataAccessException through
 * Unique.
 */
using System.Linq;
using Brarovo.Card.Domain.BO;
using NHibernate.Criterion;

namespace Brarovo.Card.Domain.DAL
{
    public class AccessorRepository : Repository<Accessor>, IAccessorRepository
    {
        public AccessorRepository(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        public Accessor GetFirstActiveOrNotDeletedByExternalId(string externalId)
        {
            var found = List<Accessor>(Restrictions.Eq("ExternalId", externalId));
            return found.FirstOrDefault(accessor => accessor.Activity == ActivityStatus.ACTIVE)
                   ?? Unique(found.Take(1).ToList(), externalId);
        }
    }
}
