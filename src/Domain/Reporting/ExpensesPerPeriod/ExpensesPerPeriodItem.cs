using System;

namespace Brarovo.Card.Domain.Reporting.ExpensesPerPeriod
{
    public class ExpensesPerPeriodItem
    {
        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public decimal Value { get; set; }
    }
}
