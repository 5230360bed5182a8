/*
 * Card-counter report whose rows each hold one counter for a card: the counter type's name with a
 * decimal value and a text value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class CardCountersReport : AbstractCardCountersReport<CardCountersItem>
    {
    }

    [DataContract]
    public class CardCountersItem : AbstractCardCountersItem
    {
        [DataMember]
        public string CounterTypeName { get; set; }

        [DataMember]
        public decimal Value { get; set; }

        [DataMember]
        public string TextValue { get; set; }
    }
}
