/*
 * Reads service requests through the base repository's Query helper. It can find a request by
 * client request id, the latest processed requests that involve an accessor, the children of a
 * request, and all requests in a date span. GetByClientRequestId and GetLastActiveByAccessor
 * consider only requests with no ParentRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public class ServiceRequestRepository : Repository<ServiceRequest>, IServiceRequestRepository
    {
        public ServiceRequestRepository(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        /// <summary>
        /// Several top-level requests may share a client request id; the one with the latest Date
        /// wins, and null is returned when none matches.
        /// </summary>
        public ServiceRequest GetByClientRequestId(Guid clientRequestId)
        {
            return Query(requests => requests
                .Where(r => r.ClientRequestId == clientRequestId && r.ParentRequest == null)
                .OrderByDescending(r => r.Date)
                .FirstOrDefault());
        }

        public ServiceRequest GetLastActiveAbortableByAccessor(Accessor accessor)
        {
            return GetLastActiveByAccessor(accessor, false, 1).FirstOrDefault();
        }

        /// <summary>
        /// The abortability test and Take run in memory, after ToList of all processed top-level
        /// requests newest first. So number 1 with includeNotAbortable false returns the newest
        /// abortable request, even when newer non-abortable ones exist.
        /// </summary>
        public IList<ServiceRequest> GetLastActiveByAccessor(Accessor accessor, bool includeNotAbortable, int number)
        {
            return Query(requests => requests
                .Where(r => (r.Source == accessor || r.Destination == accessor)
                            && r.ParentRequest == null && r.Status == ServiceRequestStatus.PROCESSED)
                .OrderByDescending(r => r.Date)
                .ToList())
                .Where(r => includeNotAbortable || r.IsAbortable())
                .Take(number)
                .ToList();
        }

        public IList<ServiceRequest> GetChildRequests(ServiceRequest request)
        {
            return Query(requests => requests.Where(r => r.ParentRequest == request).ToList());
        }

        public IList<ServiceRequest> GetByPeriod(DateTime from, DateTime to)
        {
            // Util.EndOfSpan sets the inclusive upper bound of the span. Child requests are not
            // excluded here, and requests with an equal Date are ordered by OrderIndex.
            DateTime end = Util.EndOfSpan(to);
            return Query(requests => requests.Where(r => r.Date >= from && r.Date <= end).OrderBy(r => r.Date).ThenBy(r => r.OrderIndex).ToList());
        }
    }
}
