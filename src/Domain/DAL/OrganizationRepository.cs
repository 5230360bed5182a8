/*
 * Organization repository with only the base Repository operations, bound to the given entities
 * manager.
 */
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public class OrganizationRepository : Repository<Organization>, IOrganizationRepository
    {
        public OrganizationRepository(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }
    }
}
