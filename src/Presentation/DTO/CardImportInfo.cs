/*
 * Import record for one card that names things with strings rather than ids: the group by name,
 * the client as a nested import record, and counter values as text keyed by string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class CardImportInfo
    {
        [DataMember]
        public string ExternalId { get; set; }

        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public DateTime? ActivationDate { get; set; }

        [DataMember]
        public DateTime? DeactivationDate { get; set; }

        [DataMember]
        public ActivityStatus Status { get; set; }

        [DataMember]
        public ClientImportInfo Client { get; set; }

        [DataMember]
        public Dictionary<string, string> CounterValues { get; set; }
    }
}
