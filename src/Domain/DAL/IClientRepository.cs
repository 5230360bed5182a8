using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IClientRepository : IRepository<Client>
    {
        /// <summary>Codes of the clients not marked deleted.</summary>
        ICollection<string> GetClientCodes();
    }
}
