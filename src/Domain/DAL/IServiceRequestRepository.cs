using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IServiceRequestRepository : IRepository<ServiceRequest>
    {
        /// <summary>The till's request (not a chained one) with this id, or null.</summary>
        ServiceRequest GetByClientRequestId(Guid clientRequestId);

        /// <summary>The card's last request that is financial and not aborted, or null.</summary>
        ServiceRequest GetLastActiveAbortableByAccessor(Accessor accessor);

        /// <summary>The card's last requests that are not aborted, newest first.</summary>
        IList<ServiceRequest> GetLastActiveByAccessor(Accessor accessor, bool includeNotAbortable, int number);

        IList<ServiceRequest> GetChildRequests(ServiceRequest request);

        /// <summary>Requests dated within the span, both ends included (see Util.EndOfSpan), oldest first.</summary>
        IList<ServiceRequest> GetByPeriod(DateTime from, DateTime to);
    }
}
