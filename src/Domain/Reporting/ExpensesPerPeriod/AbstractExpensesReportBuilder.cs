using System;
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.ExpensesPerPeriod
{
    /// <summary>Financial requests' value summed per period; periods without financial requests give no row.</summary>
    public abstract class AbstractExpensesReportBuilder : AbstractReportBuilder<ExpensesPerPeriodReport>
    {
        protected AbstractExpensesReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        /// <summary>Start of the period holding the date.</summary>
        protected abstract DateTime GetPeriodStart(ExpensesPerPeriodReport report, DateTime date);

        /// <summary>Last day of the period starting at the start.</summary>
        protected abstract DateTime GetPeriodEnd(ExpensesPerPeriodReport report, DateTime start);

        protected override void Fill(ExpensesPerPeriodReport report)
        {
            report.Items = GetActiveRequests(report.DateFrom, report.DateTo)
                .Where(request => request.Service != null && request.Service.IsFinancial())
                .GroupBy(request => GetPeriodStart(report, request.Date))
                .OrderBy(group => group.Key)
                .Select(group => new ExpensesPerPeriodItem
                    {
                        DateFrom = group.Key,
                        DateTo = GetPeriodEnd(report, group.Key),
                        Value = group.Sum(request => request.Value)
                    })
                .ToList();
        }
    }
}
