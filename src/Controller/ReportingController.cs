/*
 * Serves report and history requests for the card domain as a WCF service. Each report method
 * turns the incoming DTO into a domain report object. It does this either through an assembler
 * from AssemblerLocator or by copying the filter fields by hand. It then hands that object to the
 * matching builder, whose FillReport fills it in place, and assembles the same object back into a
 * DTO, mostly inside an OtisHelper.InBatch scope. The builder properties and
 * ReadOnlySessionManager are not assigned by the constructors shown, so they must be set on the
 * instance before the calls that use them. Some methods reject null settings through
 * ValidateReportNotNull, and some run their work through CallSafe or RunSafe together with a
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using log4net;
using Brarovo.Card.Domain;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Domain.Reporting;
using Brarovo.Card.Presentation.Assembler;
using Brarovo.Card.Presentation.DTO;
using Brarovo.Card.Presentation.Interface;
using Brarovo.Card.Presentation.Otis;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO.Tx;
using System.Linq.Expressions;

namespace Brarovo.Card.Presentation.Controller
{
    /// <summary>
    /// PerSession mode gives each client session its own controller instance, so the builder and
    /// session-manager properties set on that instance serve every call made within the session.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ReportingController : BaseCardController, IReportingService, ICardService
    {
        /// <summary>
        /// Builders for the three groupings of the expenses-per-period report;
        /// GetExpensesPerPeriodReport picks exactly one of them from the requested type.
        /// </summary>
        protected virtual Domain.Reporting.ExpensesPerPeriod.IExpensesPerDayReportBuilder ExpensesPerDayReportBuilder { get; set; }

        protected virtual Domain.Reporting.ExpensesPerPeriod.IExpensesPerMonthReportBuilder ExpensesPerMonthReportBuilder { get; set; }

        protected virtual Domain.Reporting.ExpensesPerPeriod.IExpensesWithoutDetalizationReportBuilder ExpensesWithoutDetalizationReportBuilder
        { get; set; }

        protected virtual Domain.Reporting.CardUsage.ICardUsageReportBuilder CardUsageReportBuilder { get; set; }

        protected virtual Domain.Reporting.CardUsage.IDetailedCardUsageReportBuilder DetailedCardUsageReportBuilder { get; set; }

        protected virtual Domain.BO.ICardTurnoverReportBuilder CardTurnoverReportBuilder { get; set; }

        protected virtual Domain.Reporting.Events.IEventsReportBuilder EventsReportBuilder { get; set; }

        protected virtual Domain.Reporting.ExternalRequests.IExternalRequestsReportBuilder ExternalRequestsReportBuilder { get; set; }

        protected virtual Domain.Reporting.OperationsList.IOperationsListReportBuilder OperationsListReportBuilder { get; set; }

        protected virtual Domain.Reporting.CardCounters.ICardCountersReportBuilder CardCountersReportBuilder { get; set; }

        protected virtual Domain.Reporting.CardCounters.IConfigurableCardCountersReportBuilder ConfigurableCardCountersReportBuilder { get; set; }

        protected virtual Domain.Reporting.OrganizationCounters.IOrganizationCountersReportBuilder OrganizationCountersReportBuilder { get; set; }

        public virtual Domain.Reporting.CardOperationTurnover.ICardOperationTurnoverReportBuilder CardOperationTurnoverReportBuilder { get; set; }

        protected virtual Domain.Reporting.SoldCards.ISoldCardsReportBuilder SoldCardsReportBuilder { get; set; }

        protected virtual Domain.Reporting.CardUsageCounts.ICardUsageCountsReportBuilder CardUsageCountsReportBuilder { get; set; }

        protected virtual Domain.Reporting.Visits.IVisitsReportBuilder VisitsReportBuilder { get; set; }

        /// <summary>
        /// In this class only GetServiceOperationHistoryByPeriod uses this manager, running its
        /// repository query inside RunTransacted.
        /// </summary>
        protected virtual Domain.DAL.ISessionManager ReadOnlySessionManager { get; set; }

        private static readonly ILog Log = LogManager.GetLogger(typeof (ReportingController));

        /// <summary>
        /// Parameterless constructor reachable only from subclasses; it passes nothing to the base
        /// constructor, unlike the public one below.
        /// </summary>
        protected ReportingController() {}

        public ReportingController(AssemblerLocator assemblerLocator, Domain.BO.EntitiesManager entitiesManager)
            : base(assemblerLocator, entitiesManager) {}

        /// <summary>
        /// Returns all service requests as DTOs through the base class's GetAllBOAsDTO, with no
        /// period filter and no read-only session manager.
        /// </summary>
        public ICollection<ServiceRequest> GetServiceOperationHistory()
        {
            return GetAllBOAsDTO<ServiceRequest, Domain.BO.ServiceRequest>();
        }

        public ICollection<ServiceRequest> GetServiceOperationHistoryByPeriod(DateTime from, DateTime to)
        {
            // The assembler is fetched and checked before CallSafe runs, so this check happens
            // before any query is made.
            var assembler = AssemblerLocator.GetAssembler<ServiceRequest, Domain.BO.ServiceRequest>();
            ValidateAssemblerNotNull(assembler);

            var result = CallSafe(
                () =>
                    {
                        var repository = Repositories.ServiceRequest;

                        ICollection<Domain.BO.ServiceRequest> serviceRequests = null;
                        // RunTransacted takes an action with no return value, so the query result
                        // leaves the transaction through the captured serviceRequests variable.
                        ReadOnlySessionManager.RunTransacted(
                            () => serviceRequests = repository.GetByPeriod(from, to));

                        // A null from the repository ends the lambda with null instead of passing
                        // null to AssembleFrom; the final ?? turns it into an empty list.
                        if (serviceRequests == null)
                            { return null; }

                        // The object from OtisHelper.InBatch is disposed when the return leaves
                        // the using block, including when AssembleFrom throws; the report methods
                        // below follow the same pattern.
                        using (OtisHelper.InBatch())
                            return assembler.AssembleFrom(serviceRequests);
                    }, "Невозможно получить данные.");

            // Callers never receive null from this method: a null from the lambda or from CallSafe
            // becomes an empty List<ServiceRequest>.
            return result ?? new List<ServiceRequest>();
        }

        public ExpensesPerPeriodReport GetExpensesPerPeriodReport
            (ExpensesPerPeriodReportType type, ExpensesPerPeriodReport settings)
        {
            // The null check comes first because the DTO is otherwise passed straight into
            // AssembleFrom.
            ValidateReportNotNull(settings);

            // settingsBo is a new domain report built from the DTO; the chosen builder fills this
            // same object, which is then assembled into the returned DTO.
            var settingsBo = AssemblerLocator.GetAssembler<Domain.Reporting.ExpensesPerPeriod.ExpensesPerPeriodReport,
                    ExpensesPerPeriodReport>().AssembleFrom(settings);

            // The type decides only which builder runs; all three fill the same
            // ExpensesPerPeriodReport type, so a single result assembler serves every case.
            switch (type)
            {
                case ExpensesPerPeriodReportType.GroupedByDay:
                    ExpensesPerDayReportBuilder.FillReport(settingsBo);
                    break;

                case ExpensesPerPeriodReportType.GroupedByMonth:
                    ExpensesPerMonthReportBuilder.FillReport(settingsBo);
                    break;

                case ExpensesPerPeriodReportType.Common:
                    ExpensesWithoutDetalizationReportBuilder.FillReport(settingsBo);
                    break;

                // Any value outside the three named cases, such as an arbitrary integer cast to
                // the enum, raises a fault here before anything is assembled.
                default:
                    throw CreateFaultException("Unknown report type " + type,
                        "Ошибка построения отчета. Неизвестный тип группировки.");
            }

            var assembler = AssemblerLocator.GetAssembler<ExpensesPerPeriodReport,
                Domain.Reporting.ExpensesPerPeriod.ExpensesPerPeriodReport>();
            using (OtisHelper.InBatch())
                return assembler.AssembleFrom(settingsBo);
        }


        /// <summary>
        /// The flow matches the expenses report with a single builder: the DTO goes to a domain
        /// object through one assembler, is filled in place, and comes back through the reverse
        /// assembler.
        /// </summary>
        public CardUsageReport GetCardUsagesReport(CardUsageReport settings)
        {
            ValidateReportNotNull(settings);

            var settingsAssembler = AssemblerLocator.GetAssembler<Domain.Reporting.CardUsage.CardUsageReport, CardUsageReport>();
            var settingsBo = settingsAssembler.AssembleFrom(settings);

            // FillReport's return value is unused; the builder writes its results into settingsBo,
            // so it must run before the assembly below or the caller would get back only the
            // settings.
            CardUsageReportBuilder.FillReport(settingsBo);

            var resultAssembler = AssemblerLocator.GetAssembler<CardUsageReport, Domain.Reporting.CardUsage.CardUsageReport>();
            using (OtisHelper.InBatch())
                return resultAssembler.AssembleFrom(settingsBo);
        }

        /// <summary>
        /// Mirrors GetCardUsagesReport, using the detailed report types and their builder.
        /// </summary>
        public DetailedCardUsageReport GetDetailedCardUsagesReport(DetailedCardUsageReport settings)
        {
            ValidateReportNotNull(settings);

            var settingsAssembler = AssemblerLocator
                .GetAssembler<Domain.Reporting.CardUsage.DetailedCardUsageReport, DetailedCardUsageReport>();
            var settingsBo = settingsAssembler.AssembleFrom(settings);

            DetailedCardUsageReportBuilder.FillReport(settingsBo);

            var resultAssembler = AssemblerLocator
                .GetAssembler<DetailedCardUsageReport, Domain.Reporting.CardUsage.DetailedCardUsageReport>();
            using (OtisHelper.InBatch())
                return resultAssembler.AssembleFrom(settingsBo);
        }

        public IList<EventType> GetAllEventTypes()
        {
            // Converts the full list from the domain EventType.GetAll() into DTOs; this call takes
            // no settings and does no validation.
            return OtisHelper.AssembleFrom<EventType, Domain.BO.Events.EventType>(Domain.BO.Events.EventType.GetAll());
        }

        public EventsReport GetEventsReport(EventsReport report)
        {
            ValidateReportNotNull(report);

            // The DTO is dereferenced here for logging, so the null check must stay before this
            // line.
            Log.DebugFormat("Trying to load events for period {0} - {1}.", report.DateFrom, report.DateTo);

            // Only event codes, the period and the paging values reach the builder; the domain
            // object is built by hand rather than through an assembler.
            var reportBo = new Domain.Reporting.Events.EventsReport
                               {
                                   EventCodes = report.EventCodes,
                                   DateFrom = report.DateFrom,
                                   DateTo = report.DateTo,
                                   PageSize = report.PageSize,
                                   PageNum = report.PageNum,
                               };

            // Filling and assembling both run inside one CallSafe call with its message, and here
            // the assembly is not wrapped in OtisHelper.InBatch.
            return CallSafe(() =>
                                {
                                    EventsReportBuilder.FillReport(reportBo);
                                    return OtisHelper.AssembleFrom<EventsReport, Domain.Reporting.Events.EventsReport>(
                                        reportBo);
                                }, "Невозможно получить список событий");
        }

        /// <summary>
        /// Shared guard for report settings; T serves only to put the type name into the logged and
        /// thrown message.
        /// </summary>
        private void ValidateReportNotNull<T>(T report) where T : class
        {
            // ReferenceEquals tests for a real null reference without going through any ==
            // overload on T. For a null CardUsageReport the message is the full type name followed
            // by " : Settings object is null". It is logged as an error and handed to
            // CreateFaultException, and the exception that call returns is thrown.
            if (ReferenceEquals(report, null))
            {
                var msg = string.Format("{0} : Settings object is null", typeof (T));
                Log.Error(msg);
                throw CreateFaultException(msg, "Параметры отчета не могут быть пустыми");
            }
        }

        public ExternalRequestsReport GetExternalRequestsReport(ExternalRequestsReport report)
        {
            ValidateReportNotNull(report);

            Log.DebugFormat("Trying to load external requests for period {0} - {1}.", report.DateFrom, report.DateTo);

            // Only DateFrom and DateTo are copied, so the builder sees nothing else from the DTO.
            var reportBo = new Domain.Reporting.ExternalRequests.ExternalRequestsReport
            {
                DateFrom = report.DateFrom,
                DateTo = report.DateTo
            };

            return CallSafe(() =>
            {
                ExternalRequestsReportBuilder.FillReport(reportBo);
                return OtisHelper.AssembleFrom<ExternalRequestsReport, Domain.Reporting.ExternalRequests.ExternalRequestsReport>(
                    reportBo);
            }, "Невозможно получить список ошибочных операций");
        }

        public OperationsListReport GetOperationsListReport(OperationsListReport report)
        {
            ValidateReportNotNull(report);

            Log.DebugFormat("Trying to load operations list report for period {0} - {1}.", report.DateFrom,
                            report.DateTo);

            // The period and the IncludeDeletedCards flag are copied into a new domain report,
            // built by hand like the events report.
            var reportBo = new Domain.Reporting.OperationsList.OperationsListReport
                               {
                                   DateFrom = report.DateFrom,
                                   DateTo = report.DateTo,
                                   IncludeDeletedCards = report.IncludeDeletedCards
                               };

            return CallSafe(
                () =>
                    {
                        OperationsListReportBuilder.FillReport(reportBo);
                        return OtisHelper.AssembleFrom<OperationsListReport, Domain.Reporting.OperationsList.OperationsListReport>(
                                                                                                                                    reportBo);
                    }, "Невозможно получить ленту операций");
        }

        /// <summary>
        /// Thin wrapper that passes a fresh domain report, the caller's DTO and the plain card
        /// counters builder to the shared generic routine.
        /// </summary>
        public CardCountersReport GetCardCountersReport(CardCountersReport report)
        {
            return
                CreateCardCountersReport<Domain.Reporting.CardCounters.CardCountersReport,
                    Domain.Reporting.CardCounters.CardCountersItem, CardCountersReport, DTO.CardCountersItem>(
                    new Domain.Reporting.CardCounters.CardCountersReport(),
                    report,
                    CardCountersReportBuilder);
        }

        /// <summary>
        /// Same as GetCardCountersReport, using the configurable report and item types and their
        /// builder.
        /// </summary>
        public ConfigurableCardCountersReport GetConfigurableCardCountersReport(
            ConfigurableCardCountersReport report)
        {
            return
                CreateCardCountersReport<Domain.Reporting.CardCounters.ConfigurableCardCountersReport,
                    Domain.Reporting.CardCounters.ConfigurableCardCountersItem, ConfigurableCardCountersReport, DTO.ConfigurableCardCountersItem>(
                    new Domain.Reporting.CardCounters.ConfigurableCardCountersReport(),
                    report,
                    ConfigurableCardCountersReportBuilder);
        }

        /// <summary>
        /// Common path for both card counters reports. The generic constraints tie each report type
        /// to its item type on both the domain and DTO sides, so one body can serve both pairs.
        /// </summary>
        private ReportDto CreateCardCountersReport<ReportBo, ItemBo, ReportDto, ItemDto>(
            ReportBo reportBo,
            ReportDto report,
            IReportBuilder<ReportBo> builder)
            where ReportBo : Domain.Reporting.CardCounters.AbstractCardCountersReport<ItemBo>
            where ItemBo : Domain.Reporting.CardCounters.AbstractCardCountersItem
            where ReportDto : AbstractCardCountersReport<ItemDto>
            where ItemDto : DTO.AbstractCardCountersItem
        {

            // Only accessor groups, counter types and the deleted-card flag carry over from the
            // DTO into the domain report.
            reportBo.AccessorGroups = report.AccessorGroups;
            reportBo.CounterTypes = report.CounterTypes;
            reportBo.IncludeDeletedCards = report.IncludeDeletedCards;

            var assembler = AssemblerLocator.GetAssembler<ReportDto, ReportBo>();
            // The builder fills reportBo in place; the assembler fetched above then converts that
            // filled object.
            builder.FillReport(reportBo);
            using (OtisHelper.InBatch())
                return assembler.AssembleFrom(reportBo);
        }

        public OrganizationCountersReport GetOrganizationCountersReport(OrganizationCountersReport report)
        {
            // Only CounterTypes is carried into the domain report that the builder fills.
            var reportBo = new Domain.Reporting.OrganizationCounters.OrganizationCountersReport
                               {
                                   CounterTypes = report.CounterTypes
                               };

            var assembler = AssemblerLocator.GetAssembler<OrganizationCountersReport, Domain.Reporting.OrganizationCounters.OrganizationCountersReport>();

            OrganizationCountersReportBuilder.FillReport(reportBo);
            using (OtisHelper.InBatch())
                {return assembler.AssembleFrom(reportBo);}
        }

        public CardTurnoverReport GetCardTurnoverReport(CardTurnoverReport report)
        {
            // The period goes in through the constructor, while the usage and grouping flags are
            // set as properties afterwards.
            var reportBo =
                new Domain.BO.CardTurnoverReport(report.From, report.To)
                    {
                        ShowOnlyUsedCards = report.ShowOnlyUsedCards,
                        GroupByCards = report.GroupByCards,
                        GroupByOrganizations = report.GroupByOrganizations,
                        IncludeDeletedCards = report.IncludeDeletedCards
                    };
            // The three filter collections already exist on the domain report; they are filled
            // through AddToList from the DTO's filters rather than being assigned.
            reportBo.ServicesFilter.AddToList(report.ServicesFilter);
            reportBo.CardTypesFilter.AddToList(report.CardTypesFilter);
            reportBo.OrganizationsFilter.AddToList(report.OrganizationsFilter);

            CardTurnoverReportBuilder.FillReport(reportBo);
            using (OtisHelper.InBatch())
                {return OtisHelper.AssembleFrom<CardTurnoverReport, Domain.BO.CardTurnoverReport>(reportBo);}
        }

        public DTO.CardOperationTurnoverReport GetCardOperationTurnoverReport(DTO.CardOperationTurnoverReport report)
        {
            // Same pattern as GetCardTurnoverReport, with an additional cards filter and no
            // grouping or used-cards flags.
            var reportBo =
                new Domain.Reporting.CardOperationTurnover.CardOperationTurnoverReport(report.From, report.To)
                 {
                     IncludeDeletedCards = report.IncludeDeletedCards
                 };
            reportBo.ServicesFilter.AddToList(report.ServicesFilter);
            reportBo.CardTypesFilter.AddToList(report.CardTypesFilter);
            reportBo.OrganizationsFilter.AddToList(report.OrganizationsFilter);
            reportBo.CardsFilter.AddToList(report.CardsFilter);

            CardOperationTurnoverReportBuilder.FillReport(reportBo);

            using (OtisHelper.InBatch())
                {return OtisHelper.AssembleFrom<DTO.CardOperationTurnoverReport, Domain.Reporting.CardOperationTurnover.CardOperationTurnoverReport>(reportBo);}
        }

        public SoldCardsReport GetSoldCardsReport(SoldCardsReport report)
        {
            // Built by hand from the DTO's accessor groups, period and deleted-card flag, then
            // filled and assembled like the other reports.
            var reportBo = new Domain.Reporting.SoldCards.SoldCardsReport
                               {
                                   AccessorGroups = report.AccessorGroups,
                                   DateFrom = report.DateFrom,
                                   DateTo = report.DateTo,
                                   IncludeDeletedCards = report.IncludeDeletedCards
                               };

            SoldCardsReportBuilder.FillReport(reportBo);
            using (OtisHelper.InBatch())
                {return OtisHelper.AssembleFrom<SoldCardsReport, Domain.Reporting.SoldCards.SoldCardsReport>(reportBo);}
        }

        public CardUsageCountsReport GetCardUsageCountsReport(CardUsageCountsReport report)
        {
            // Like the sold cards report, with an additional Services filter copied from the DTO.
            var reportBo = new Domain.Reporting.CardUsageCounts.CardUsageCountsReport
                               {
                                   AccessorGroups = report.AccessorGroups,
                                   Services = report.Services,
                                   DateFrom = report.DateFrom,
                                   DateTo = report.DateTo,
                                   IncludeDeletedCards = report.IncludeDeletedCards
                               };

            CardUsageCountsReportBuilder.FillReport(reportBo);
            using (OtisHelper.InBatch())
                {return OtisHelper.AssembleFrom<CardUsageCountsReport, Domain.Reporting.CardUsageCounts.CardUsageCountsReport>(reportBo);}
        }

        public VisitsReport GetVisitsReport(VisitsReport report)
        {
            // RunSafe takes an action with no return value, so the assembled report leaves the
            // lambda through this captured variable; it stays null until the assignment inside
            // runs.
            VisitsReport result = null;

            // Unlike the other methods, the whole body runs inside RunSafe with its message,
            // including reading the DTO fields.
            RunSafe(() =>
                    {
                        var visitsReport = new Domain.Reporting.Visits.VisitsReport
                                               {
                                                   AccessorGroups = report.AccessorGroups,
                                                   DateFrom = report.DateFrom,
                                                   DateTo = report.DateTo,
                                                   IncludeDeletedCards = report.IncludeDeletedCards,
                                                   CameServiceExternalId = report.CameServiceExternalId,
                                                   LeftServiceExternalId = report.LeftServiceExternalId
                                               };

                        VisitsReportBuilder.FillReport(visitsReport);
                        using (OtisHelper.InBatch())
                        {
                            result = OtisHelper.AssembleFrom<VisitsReport, Domain.Reporting.Visits.VisitsReport>(visitsReport);
                        }
                    }, "Ошибка построения отчета");

            return result;
        }
    }
}
