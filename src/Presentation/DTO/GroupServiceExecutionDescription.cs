/*
 * Names a service and an organization by external ids rather than Guids, with a decimal value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class GroupServiceExecutionDescription
    {
        [DataMember]
        public string ServiceExternalId { get; set; }

        [DataMember]
        public string OrganizationExternalId { get; set; }

        [DataMember]
        public decimal Value { get; set; }
    }
}
