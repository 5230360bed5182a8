/*
 * Three serializable strategy values, named after a client code, a card external id and a card
 * number.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public enum AssociationStrategy
    {
        [EnumMember]
        CLIENT_CODE,

        [EnumMember]
        CARD_EXTERNAL_ID,

        [EnumMember]
        CARD_NUMBER
    }
}
