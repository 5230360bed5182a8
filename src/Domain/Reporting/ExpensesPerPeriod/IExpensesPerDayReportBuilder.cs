namespace Brarovo.Card.Domain.Reporting.ExpensesPerPeriod
{
    public interface IExpensesPerDayReportBuilder : IReportBuilder<ExpensesPerPeriodReport>
    {
    }
}
