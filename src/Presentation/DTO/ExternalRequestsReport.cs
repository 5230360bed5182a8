/*
 * Report over a date range whose items are full external service request entities rather than
 * flattened rows.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class ExternalRequestsReport
    {
        [DataMember]
        public DateTime DateFrom { get; set; }

        [DataMember]
        public DateTime DateTo { get; set; }

        [DataMember]
        public List<ExternalServiceRequest> Items { get; set; }
    }
}
