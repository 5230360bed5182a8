namespace Brarovo.Card.Domain.Reporting.ExpensesPerPeriod
{
    public interface IExpensesPerMonthReportBuilder : IReportBuilder<ExpensesPerPeriodReport>
    {
    }
}
