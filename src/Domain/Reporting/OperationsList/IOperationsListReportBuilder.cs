namespace Brarovo.Card.Domain.Reporting.OperationsList
{
    public interface IOperationsListReportBuilder : IReportBuilder<OperationsListReport>
    {
    }
}
