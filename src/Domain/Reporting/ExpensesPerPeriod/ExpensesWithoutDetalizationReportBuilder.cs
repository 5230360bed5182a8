using System;
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.ExpensesPerPeriod
{
    /// <summary>One row for the whole span (value 0 when nothing was spent).</summary>
    public class ExpensesWithoutDetalizationReportBuilder : AbstractExpensesReportBuilder, IExpensesWithoutDetalizationReportBuilder
    {
        public ExpensesWithoutDetalizationReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override DateTime GetPeriodStart(ExpensesPerPeriodReport report, DateTime date)
        {
            return report.DateFrom;
        }

        protected override DateTime GetPeriodEnd(ExpensesPerPeriodReport report, DateTime start)
        {
            return report.DateTo;
        }

        protected override void Fill(ExpensesPerPeriodReport report)
        {
            base.Fill(report);
            if (!report.Items.Any())
            {
                report.Items.Add(new ExpensesPerPeriodItem { DateFrom = report.DateFrom, DateTo = report.DateTo });
            }
        }
    }
}
