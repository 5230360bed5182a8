/*
 * Turnover report by card and service, where From and To bound the period, four id lists filter
 * services, card types, organizations and cards, and the deleted-cards flag widens the set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class CardOperationTurnoverReport
    {
        [DataMember]
        public DateTime From { get; set; }

        [DataMember]
        public DateTime To { get; set; }

        [DataMember]
        public List<Guid> ServicesFilter { get; set; }

        [DataMember]
        public List<Guid> CardTypesFilter { get; set; }

        [DataMember]
        public List<Guid> OrganizationsFilter { get; set; }

        [DataMember]
        public List<Guid> CardsFilter { get; set; }

        [DataMember]
        public bool IncludeDeletedCards { get; set; }

        /// <summary>
        /// Each row names its card by number and external id and its service by name, with a count
        /// and a sum.
        /// </summary>
        [DataMember]
        public List<CardOperationTurnoverItem> Items { get; set; }
    }

    [DataContract]
    public class CardOperationTurnoverItem
    {
        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string ExternalId { get; set; }

        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public decimal Sum { get; set; }
    }
}
