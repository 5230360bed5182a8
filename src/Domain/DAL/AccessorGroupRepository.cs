/*
 * Looks accessor groups up by name through the base GetAllByPropertiesList: deleted groups are
 * left out, and no names give an empty set.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public class AccessorGroupRepository : Repository<AccessorGroup>, IAccessorGroupRepository
    {
        public AccessorGroupRepository(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        public HashSet<AccessorGroup> GetByNames(IEnumerable<string> names)
        {
            return GetAllByPropertiesList("Name", names);
        }
    }
}
