/*
 * Two filter values, NONE by default or filtering by client identifier.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public enum FilterType
    {
        [EnumMember]
        NONE,

        [EnumMember]
        FILTER_CLIENT_IDENTIFIER
    }
}
