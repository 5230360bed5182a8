using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.ExpensesPerPeriod
{
    public class ExpensesPerPeriodReport
    {
        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public List<ExpensesPerPeriodItem> Items { get; set; }
    }
}
