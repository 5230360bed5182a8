/*
 * External service request entity with service, source and destination ids, a value, request
 * identifiers, a date, the external server it belongs to, and processing fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class ExternalServiceRequest : Entity
    {
        [DataMember]
        public Guid ServiceId { get; set; }

        [DataMember]
        public Guid SourceId { get; set; }

        [DataMember]
        public Guid DestinationId { get; set; }

        [DataMember]
        public decimal Value { get; set; }

        [DataMember]
        public Guid ClientRequestId { get; set; }

        [DataMember]
        public Guid RequestId { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        /// <summary>
        /// Two statuses sit side by side: ServiceRequestStatus for the service request, and Status,
        /// which is Queued, Processed or Failed.
        /// </summary>
        [DataMember]
        public ServiceRequestStatus ServiceRequestStatus { get; set; }

        [DataMember]
        public Guid ExternalServerId { get; set; }

        [DataMember]
        public Guid? RelatedExternalRequest { get; set; }

        [DataMember]
        public DateTime? ProcessingTime { get; set; }

        [DataMember]
        public long ProcessingRevision { get; set; }

        [DataMember]
        public ExternalServiceRequestStatus Status { get; set; }

        [DataMember]
        public Guid? ServiceRequestId { get; set; }

        /// <summary>
        /// ErrorText is a plain string, and nothing here ties it to Status.
        /// </summary>
        [DataMember]
        public string ErrorText { get; set; }
    }
}
