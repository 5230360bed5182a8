/*
 * Repository contract for accessor groups, adding lookup by a list of names.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IAccessorGroupRepository : IRepository<AccessorGroup>
    {
        HashSet<AccessorGroup> GetByNames(IEnumerable<string> names);
    }
}
