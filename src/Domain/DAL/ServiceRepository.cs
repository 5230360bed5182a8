/*
 * Selects services in memory from GetAll: by a code listed in their external mapping, or by
 * whether a card group and an organization may use them.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public class ServiceRepository : Repository<Service>, IServiceRepository
    {
        public ServiceRepository(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        public Service GetUniqueFromMapping(string code)
        {
            // A code listed by no service gives null; if two or more services list it, Unique
            // throws DataAccessException.
            var found = GetAll().Where(service => service.ExternalMapping.Contains(code)).ToList();
            return found.Count == 0 ? null : Unique(found, code);
        }

        public ICollection<Service> GetAcceptableServices(AccessorGroup accessorGroup, Accountable organization)
        {
            // System services are always left out. Example: a service with no groups and only
            // organization X allowed is accepted for any card group at X.
            return GetAll()
                .Where(service => !service.IsSystem
                                  && (service.AccessorGroups.Count == 0 || service.AccessorGroups.Contains(accessorGroup))
                                  && (service.Organizations.Count == 0 || service.Organizations.Contains(organization)))
                .ToList();
        }

        public ICollection<Service> GetAcceptableServices(Organization organization, Accessor accessor)
        {
            return GetAcceptableServices(accessor.Group, organization);
        }
    }
}
