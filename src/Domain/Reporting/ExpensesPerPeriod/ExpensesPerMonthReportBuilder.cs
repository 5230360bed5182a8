using System;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.ExpensesPerPeriod
{
    public class ExpensesPerMonthReportBuilder : AbstractExpensesReportBuilder, IExpensesPerMonthReportBuilder
    {
        public ExpensesPerMonthReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override DateTime GetPeriodStart(ExpensesPerPeriodReport report, DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        protected override DateTime GetPeriodEnd(ExpensesPerPeriodReport report, DateTime start)
        {
            return start.AddMonths(1).AddDays(-1);
        }
    }
}
