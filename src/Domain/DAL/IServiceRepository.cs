using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IServiceRepository : IRepository<Service>
    {
        /// <summary>The service that lists this code among its external mapping, or null.</summary>
        Service GetUniqueFromMapping(string code);

        /// <summary>Services allowed for the card type and the organization (an empty allowed list means any).</summary>
        ICollection<Service> GetAcceptableServices(AccessorGroup accessorGroup, Accountable organization);

        ICollection<Service> GetAcceptableServices(Organization organization, Accessor accessor);
    }
}
