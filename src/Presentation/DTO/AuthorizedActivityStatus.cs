/*
 * Three-state activity value for authorized clients; NOT_DEFINED comes first, so it is the default
 * when unset.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public enum AuthorizedActivityStatus
    {
        [EnumMember]
        NOT_DEFINED,

        [EnumMember]
        ACTIVE,

        [EnumMember]
        NOT_ACTIVE
    }
}
