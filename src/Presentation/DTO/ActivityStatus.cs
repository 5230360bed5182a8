/*
 * Five activity states serialized by member name through EnumMember, so renaming a member changes
 * the value sent over the wire.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public enum ActivityStatus
    {
        [EnumMember]
        ACTIVE,

        [EnumMember]
        SUSPENDED,

        [EnumMember]
        NEW,

        [EnumMember]
        NOT_DEFINED,

        [EnumMember]
        NOT_ACTIVE
    }
}
