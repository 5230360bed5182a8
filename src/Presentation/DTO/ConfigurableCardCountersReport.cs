/*
 * Card-counter report whose rows carry a list of nullable decimal values instead of one named
 * counter, so a row can leave a position empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class ConfigurableCardCountersReport : AbstractCardCountersReport<ConfigurableCardCountersItem>
    {
    }

    [DataContract]
    public class ConfigurableCardCountersItem : AbstractCardCountersItem
    {
        [DataMember]
        public List<decimal?> Values { get; set; }
    }
}
