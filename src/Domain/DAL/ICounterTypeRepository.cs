/*
 * Repository contract for counter types, adding lookup by a list of names.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface ICounterTypeRepository : IRepository<CounterType>
    {
        HashSet<CounterType> GetByNames(IEnumerable<string> names);
    }
}
