/*
 * Serializable record of one service request: optional service, source and destination ids, a
 * decimal amount, the client's request id, its date, processed or aborted status, an optional
 * parent request with an order index, and whether it ran automatically.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class ServiceRequest : Entity
    {
        [DataMember]
        public Guid? ServiceId { get; set; }

        [DataMember]
        public Guid? SourceId { get; set; }

        [DataMember]
        public Guid? DestinationId { get; set; }

        [DataMember]
        public decimal Value { get; set; }

        [DataMember]
        public Guid ClientRequestId { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public ServiceRequestStatus Status { get; set; }

        [DataMember]
        public Guid? ParentRequestId { get; set; }

        [DataMember]
        public int OrderIndex { get; set; }

        [DataMember]
        public bool IsAutomatic { get; set; }
    }
}
