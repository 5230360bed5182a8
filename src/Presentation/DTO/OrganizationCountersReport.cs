/*
 * Counter report for organizations, filtered by counter type ids, where each row pairs an
 * organization's id and name with a counter type name and its decimal value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class OrganizationCountersReport
    {
        [DataMember]
        public List<Guid> CounterTypes { get; set; }

        [DataMember]
        public List<OrganizationCountersItem> Items { get; set; }
    }

    [DataContract]
    public class OrganizationCountersItem
    {
        [DataMember]
        public Guid OrganizationId { get; set; }

        [DataMember]
        public string OrganizationName { get; set; }

        [DataMember]
        public string CounterTypeName { get; set; }

        [DataMember]
        public decimal Value { get; set; }
    }
}
