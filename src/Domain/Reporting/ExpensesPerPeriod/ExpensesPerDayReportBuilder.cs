using System;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.ExpensesPerPeriod
{
    public class ExpensesPerDayReportBuilder : AbstractExpensesReportBuilder, IExpensesPerDayReportBuilder
    {
        public ExpensesPerDayReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override DateTime GetPeriodStart(ExpensesPerPeriodReport report, DateTime date)
        {
            return date.Date;
        }

        protected override DateTime GetPeriodEnd(ExpensesPerPeriodReport report, DateTime start)
        {
            return start;
        }
    }
}
