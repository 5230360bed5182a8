/*
 * Serializable visits report used as both request and result: the caller sets accessor groups, a
 * date range, whether deleted cards count, and the external ids of the arrival and departure
 * services. It gets back items that each hold a card number, an external id, an arrival date and
 * an optional departure date.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class VisitsReport
    {
        [DataMember]
        public List<Guid> AccessorGroups { get; set; }

        [DataMember]
        public DateTime DateFrom { get; set; }

        [DataMember]
        public DateTime DateTo { get; set; }

        [DataMember]
        public bool IncludeDeletedCards { get; set; }

        [DataMember]
        public string CameServiceExternalId { get; set; }

        [DataMember]
        public string LeftServiceExternalId { get; set; }

        [DataMember]
        public List<VisitsItem> Items { get; set; }
    }

    [DataContract]
    public class VisitsItem
    {
        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string ExternalId { get; set; }

        [DataMember]
        public DateTime CameDate { get; set; }

        /// <summary>
        /// Nullable, so an item can be listed without a departure date.
        /// </summary>
        [DataMember]
        public DateTime? LeftDate { get; set; }
    }
}
