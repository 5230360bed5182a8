/*
 * Returns the distinct codes of clients not marked deleted, skipping null codes; the HashSet drops
 * repeated codes.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public class ClientRepository : Repository<Client>, IClientRepository
    {
        public ClientRepository(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        public ICollection<string> GetClientCodes()
        {
            return new HashSet<string>(Query(clients => clients.Where(c => !c.IsDeleted && c.Code != null).Select(c => c.Code).ToList()));
        }
    }
}
