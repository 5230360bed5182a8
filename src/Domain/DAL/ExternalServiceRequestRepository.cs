/*
 * Finds the external record for a request id, considering only records whose service request
 * status is PROCESSED, so a record marked ABORTED yields null; with several matches, one of them
 * is returned.
 */
using System;
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public class ExternalServiceRequestRepository : Repository<ExternalServiceRequest>, IExternalServiceRequestRepository
    {
        public ExternalServiceRequestRepository(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        public ExternalServiceRequest GetByRequestId(Guid requestId)
        {
            return Query(requests => requests.FirstOrDefault(r => r.RequestId == requestId
                                                                  && r.ServiceRequestStatus == ServiceRequestStatus.PROCESSED));
        }
    }
}
