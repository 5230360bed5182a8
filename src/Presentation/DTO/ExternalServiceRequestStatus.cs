/*
 * Queued, processed or failed state of an external service request; Queued is first, so it is the
 * default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public enum ExternalServiceRequestStatus
    {
        [EnumMember]
        Queued,

        [EnumMember]
        Processed,

        [EnumMember]
        Failed
    }
}
