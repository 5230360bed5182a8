/*
 * Repository contract for organizations, with only the generic operations.
 */
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IOrganizationRepository : IRepository<Organization>
    {
    }
}
