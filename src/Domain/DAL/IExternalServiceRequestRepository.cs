using System;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IExternalServiceRequestRepository : IRepository<ExternalServiceRequest>
    {
        /// <summary>The record made for the request with this id, or null.</summary>
        ExternalServiceRequest GetByRequestId(Guid requestId);
    }
}
