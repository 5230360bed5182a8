using System;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>A record of a service request for another server (a POS server's request queued on the main one).</summary>
    public class ExternalServiceRequest : BaseEntity
    {
        public ExternalServiceRequest()
        {
        }

        public ExternalServiceRequest(ServiceRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            ServiceId = request.Service == null ? Guid.Empty : request.Service.Id;
            SourceId = request.Source == null ? Guid.Empty : request.Source.Id;
            DestinationId = request.Destination == null ? Guid.Empty : request.Destination.Id;
            Value = request.Value;
            ClientRequestId = request.ClientRequestId;
            RequestId = request.Id;
            Date = request.Date;
            ServiceRequestStatus = request.Status;
        }

        public Guid ServiceId { get; set; }

        public Guid SourceId { get; set; }

        public Guid DestinationId { get; set; }

        public decimal Value { get; set; }

        public Guid ClientRequestId { get; set; }

        /// <summary>The Id of the request on the server that made it.</summary>
        public Guid RequestId { get; set; }

        public DateTime Date { get; set; }

        public ServiceRequestStatus ServiceRequestStatus { get; set; }

        public Guid ExternalServerId { get; set; }

        /// <summary>For an abort: the external request of the request aborted.</summary>
        public Guid? RelatedExternalRequest { get; set; }

        public DateTime? ProcessingTime { get; set; }

        public long ProcessingRevision { get; set; }

        public ExternalServiceRequestStatus Status { get; set; }

        /// <summary>The Id of the request made here when it was processed.</summary>
        public Guid? ServiceRequestId { get; set; }

        public string ErrorText { get; set; }

        public override string ToString()
        {
            return string.Format("ExternalServiceRequest {0} (service {1}, request {2}, {3}, {4})", Id, ServiceId, RequestId, ServiceRequestStatus, Status);
        }
    }
}
