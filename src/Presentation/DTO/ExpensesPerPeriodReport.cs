/*
 * Expenses report for a date range whose rows each carry their own from–to span and a single
 * decimal value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class ExpensesPerPeriodReport
    {
        [DataMember]
        public DateTime DateFrom { get; set; }

        [DataMember]
        public DateTime DateTo { get; set; }

        [DataMember]
        public List<ExpensesPerPeriodItem> Items { get; set; }
    }

    [DataContract]
    public class ExpensesPerPeriodItem
    {
        [DataMember]
        public DateTime DateFrom { get; set; }

        [DataMember]
        public DateTime DateTo { get; set; }

        [DataMember]
        public decimal Value { get; set; }
    }
}
