/*
 * Looks counter types up by name through the base GetAllByPropertiesList, leaving out deleted
 * types; no names give an empty set.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public class CounterTypeRepository : Repository<CounterType>, ICounterTypeRepository
    {
        public CounterTypeRepository(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        public HashSet<CounterType> GetByNames(IEnumerable<string> names)
        {
            return GetAllByPropertiesList("Name", names);
        }
    }
}
