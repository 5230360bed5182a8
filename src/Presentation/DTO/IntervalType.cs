/*
 * Four calendar intervals from day to year; Day is first, so an unset value reads as Day.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public enum IntervalType
    {
        [EnumMember]
        Day,

        [EnumMember]
        Week,

        [EnumMember]
        Month,

        [EnumMember]
        Year
    }
}
