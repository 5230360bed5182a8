/*
 * Serializable enumeration of a service request's outcome, processed or aborted, with upper-case
 * member names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public enum ServiceRequestStatus
    {
        [EnumMember]
        PROCESSED,

        [EnumMember]
        ABORTED
    }
}
