/*
 * Paged event report: the request gives event codes, a date range, a page size and a page number,
 * and the result holds the matching events plus a total count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class EventsReport
    {
        [DataMember]
        public List<int> EventCodes { get; set; }

        [DataMember]
        public DateTime DateFrom { get; set; }

        [DataMember]
        public DateTime DateTo { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public int PageNum { get; set; }

        [DataMember]
        public int TotalCount { get; set; }

        [DataMember]
        public List<Event> Items { get; set; }
    }
}
