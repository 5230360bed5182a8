namespace Brarovo.Card.Domain.Reporting.ExpensesPerPeriod
{
    public interface IExpensesWithoutDetalizationReportBuilder : IReportBuilder<ExpensesPerPeriodReport>
    {
    }
}
