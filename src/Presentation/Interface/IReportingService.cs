/*
 * WCF contract for reporting that extends the shared read operations with service operation
 * history, the list of event types and a set of reports. Every report call takes a report object
 * and returns the same type, so one DTO carries the caller's settings in and the results out, as
 * SoldCardsReport and VisitsReport show with their filter fields and Items list.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Brarovo.Card.Presentation.DTO;

namespace Brarovo.Card.Presentation.Interface
{
    [ServiceContract]
    public interface IReportingService : ICardService
    {
        /// <summary>
        /// Takes no arguments, while the ByPeriod variant below takes from and to dates.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<ServiceRequest> GetServiceOperationHistory();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<ServiceRequest> GetServiceOperationHistoryByPeriod(DateTime from, DateTime to);

        /// <summary>
        /// The only report call with an extra argument: an ExpensesPerPeriodReportType passed
        /// beside the settings object.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ExpensesPerPeriodReport GetExpensesPerPeriodReport(ExpensesPerPeriodReportType type, ExpensesPerPeriodReport settings);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        CardUsageReport GetCardUsagesReport(CardUsageReport settings);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        DetailedCardUsageReport GetDetailedCardUsagesReport(DetailedCardUsageReport settings);

        /// <summary>
        /// Returns event types as an IList, separately from the EventsReport call, which takes a
        /// report object.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        IList<EventType> GetAllEventTypes();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        EventsReport GetEventsReport(EventsReport report);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ExternalRequestsReport GetExternalRequestsReport(ExternalRequestsReport report);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        OperationsListReport GetOperationsListReport(OperationsListReport report);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        CardCountersReport GetCardCountersReport(CardCountersReport report);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ConfigurableCardCountersReport GetConfigurableCardCountersReport(ConfigurableCardCountersReport report);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        OrganizationCountersReport GetOrganizationCountersReport(OrganizationCountersReport report);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        CardTurnoverReport GetCardTurnoverReport(CardTurnoverReport report);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        CardOperationTurnoverReport GetCardOperationTurnoverReport(CardOperationTurnoverReport report);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        SoldCardsReport GetSoldCardsReport(SoldCardsReport report);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        CardUsageCountsReport GetCardUsageCountsReport(CardUsageCountsReport report);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        VisitsReport GetVisitsReport(VisitsReport report);
    }
}
