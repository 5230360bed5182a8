/*
 * Exposes the card system's WCF operations for tills, staff management, reporting and main-server
 * sync through one class that implements all five contracts. Each operation is a one-line
 * pass-through to one of four controllers held in protected properties. Management calls go to
 * ManagementController, till calls to POSController, report calls to ReportingController, and
 * upload, nomenclature, registration and offline-processing calls to MainServerController. WCF
 * creates one instance per client session, so every call made over a session uses the same
 * controller references. Only the till operations that run or cancel card operations check their
 * arguments here; every other call hands its input to the controller unchanged.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Brarovo.Card.Presentation.Controller;
using Brarovo.Card.Presentation.DTO;
using Brarovo.Card.Presentation.Interface;

namespace Brarovo.Card.Presentation
{
    /// <summary>
    /// Provides POS services via WCF.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class CardService : IPOSService, IManagementService, IReportingService, ICardService,
        IMainServerService
    {
        /// <summary>
        /// Receives every management call except the upload, nomenclature, registration and
        /// offline-processing ones, which sit in the same region but go to MainServerController.
        /// The setter is protected, so only this class or a subclass can assign it, and a
        /// delegating call made while it is null throws NullReferenceException.
        /// </summary>
        protected ManagementController ManagementController { get; set; }

        /// <summary>
        /// Serves all IReportingService operations; each report method passes the caller's object
        /// straight in and returns whatever the controller builds.
        /// </summary>
        protected ReportingController ReportingController { get; set; }

        /// <summary>
        /// Handles till-side lookups, card operations, cancellations and authorization requests.
        /// </summary>
        protected POSController POSController { get; set; }

        /// <summary>
        /// Target of the synchronisation calls that exchange service requests, events, nomenclature
        /// and registration data with the main server.
        /// </summary>
        protected MainServerController MainServerController { get; set; }

        /// <summary>
        /// Sits outside the regions but is routed like the management operations, passing the id
        /// unchanged to ManagementController.
        /// </summary>
        public void UnmarkDeleted(Guid id)
        {
            ManagementController.UnmarkDeleted(id);
        }

        #region IManagementService Members

        /// <summary>
        /// Account types, accessor groups, organizations, accessors, clients, services, service
        /// types, counter types and scheduled tasks all follow the same add, remove by Guid, update
        /// by DTO and get pattern, with no checks at this layer.
        /// </summary>
        public ICollection<AccountType> GetAccountTypes()
        {
            return ManagementController.GetAccountTypes();
        }

        public void AddAccountType(AccountType accountTypeDTO)
        {
            ManagementController.AddAccountType(accountTypeDTO);
        }

        public void RemoveAccountType(Guid id)
        {
            ManagementController.RemoveAccountType(id);
        }

        public void UpdateAccountType(AccountType accountTypeDTO)
        {
            ManagementController.UpdateAccountType(accountTypeDTO);
        }

        public void AddAccessorGroup(AccessorGroup accessorGroupDTO)
        {
            ManagementController.AddAccessorGroup(accessorGroupDTO);
        }

        public void RemoveAccessorGroup(Guid id)
        {
            ManagementController.RemoveAccessorGroup(id);
        }

        public void UpdateAccessorGroup(AccessorGroup accessorGroupDTO)
        {
            ManagementController.UpdateAccessorGroup(accessorGroupDTO);
        }

        /// <summary>
        /// Two read shapes are offered for groups, as for most entities below: an IList from the
        /// Light method and an ICollection from the plural getter, both built by the controller.
        /// </summary>
        public IList<AccessorGroup> GetAllAccessorGroupsLight()
        {
            return ManagementController.GetAllAccessorGroupsLight();
        }

        public AccessorGroup GetAccessorGroup(Guid id)
        {
            return ManagementController.GetAccessorGroup(id);
        }

        public ICollection<AccessorGroup> GetAccessorGroups()
        {
            return ManagementController.GetAccessorGroups();
        }

        public void AddOrganization(Organization organizationDTO)
        {
            ManagementController.AddOrganization(organizationDTO);
        }

        public void RemoveOrganization(Guid id)
        {
            ManagementController.RemoveOrganization(id);
        }

        public void UpdateOrganization(Organization organizationDTO)
        {
            ManagementController.UpdateOrganization(organizationDTO);
        }

        public IList<Organization> GetAllOrganizationsLight()
        {
            return ManagementController.GetAllOrganizationsLight();
        }

        /// <summary>
        /// Management overload keyed by Guid; the till-side GetOrganization(string) further down
        /// goes to POSController instead.
        /// </summary>
        public Organization GetOrganization(Guid id)
        {
            return ManagementController.GetOrganization(id);
        }

        public ICollection<Organization> GetOrganizations()
        {
            return ManagementController.GetOrganizations();
        }

        public void AddAccessor(Accessor accessorDTO)
        {
            ManagementController.AddAccessor(accessorDTO);
        }

        /// <summary>
        /// The whole collection goes to the controller in one call, so how a partial failure is
        /// handled is decided there.
        /// </summary>
        public void AddAccessors(ICollection<Accessor> accessorDTOs)
        {
            ManagementController.AddAccessors(accessorDTOs);
        }

        public void RemoveAccessor(Guid id)
        {
            ManagementController.RemoveAccessor(id);
        }

        public void UpdateAccessor(Accessor accessorDTO)
        {
            ManagementController.UpdateAccessor(accessorDTO);
        }

        public IList<CardAccessor> GetAllCardAccessorsLight()
        {
            return ManagementController.GetAllCardAccessorsLight();
        }

        public CardAccessor GetCardAccessor(Guid id)
        {
            return ManagementController.GetCardAccessor(id);
        }

        /// <summary>
        /// Both GroupAddAccessors overloads take the same creation config; the second also carries
        /// service executions to apply to the created accessors.
        /// </summary>
        public void GroupAddAccessors(GroupAccessorsCreationConfig config)
        {
            ManagementController.GroupAddAccessors(config);
        }

        public void GroupAddAccessors(GroupAccessorsCreationConfig config, IList<GroupServiceExecutionDescription> services)
        {
           ManagementController.GroupAddAccessors(config, services);
        }

        /// <summary>
        /// Returns the count produced by the controller. filterType is the same enum CardsImporter
        /// turns into a row filter: FILTER_CLIENT_IDENTIFIER drops rows whose client code already
        /// exists or that have no client, and any other value keeps every row.
        /// </summary>
        public int ImportCards(IList<CardImportInfo> cards, FilterType filterType)
        {
            return ManagementController.ImportCards(cards, filterType);
        }
        /// <summary>
        /// Works on the same CardImportInfo rows as ImportCards but returns nothing;
        /// associationStrategy is forwarded unchanged.
        /// </summary>
        public void UpdateCardsByImportInfo(IList<CardImportInfo> cards, AssociationStrategy associationStrategy)
        {
            ManagementController.UpdateCardsByImportInfo(cards, associationStrategy);
        }

        /// <summary>
        /// Takes accessors as a list of strings rather than DTOs, paired with the service
        /// executions to run for them.
        /// </summary>
        public void ExecuteForGroup(IList<string> accessors, IList<GroupServiceExecutionDescription> services)
        {
            ManagementController.ExecuteForGroup(accessors, services);
        }

        public ICollection<Accessor> GetAccessors()
        {
            return ManagementController.GetAccessors();
        }

        public void AddClient(Client clientDTO)
        {
            ManagementController.AddClient(clientDTO);
        }

        public void RemoveClient(Guid id)
        {
            ManagementController.RemoveClient(id);
        }

        public void AddClients(ICollection<Client> clientDTOs)
        {
            ManagementController.AddClients(clientDTOs);
        }

        public void UpdateClient(Client clientDTO)
        {
            ManagementController.UpdateClient(clientDTO);
        }

        public IList<Client> GetAllClientsLight()
        {
            return ManagementController.GetAllClientsLight();
        }

        public Client GetClient(Guid id)
        {
            return ManagementController.GetClient(id);
        }

        public ICollection<Client> GetClients()
        {
            return ManagementController.GetClients();
        }

        public ICollection<Service> GetServices()
        {
            return ManagementController.GetServices();
        }

        public void AddService(Service serviceDTO)
        {
            ManagementController.AddService(serviceDTO);
        }

        public void RemoveService(Guid id)
        {
            ManagementController.RemoveService(id);
        }

        public void UpdateService(Service serviceDTO)
        {
            ManagementController.UpdateService(serviceDTO);
        }

        public IList<Service> GetAllServicesLight()
        {
            return ManagementController.GetAllServicesLight();
        }

        public Service GetService(Guid id)
        {
            return ManagementController.GetService(id);
        }

        public void AddServiceType(ServiceType serviceTypeDTO)
        {
            ManagementController.AddServiceType(serviceTypeDTO);
        }

        public void RemoveServiceType(Guid id)
        {
            ManagementController.RemoveServiceType(id);
        }

        public void UpdateServiceType(ServiceType serviceTypeDTO)
        {
            ManagementController.UpdateServiceType(serviceTypeDTO);
        }

        public ICollection<ServiceType> GetServiceTypes()
        {
            return ManagementController.GetServiceTypes();
        }

        public void AddCounterType(CounterType counterTypeDTO)
        {
            ManagementController.AddCounterType(counterTypeDTO);
        }

        public void RemoveCounterType(Guid id)
        {
            ManagementController.RemoveCounterType(id);
        }

        public ICollection<CounterType> GetCounterTypes()
        {
            return ManagementController.GetCounterTypes();
        }

        public void UpdateCounterType(CounterType counterTypeDTO)
        {
            ManagementController.UpdateCounterType(counterTypeDTO);
        }

        public void AddScheduledTask(ScheduledTask scheduledTask)
        {
            ManagementController.AddScheduledTask(scheduledTask);
        }

        public void RemoveScheduledTask(Guid id)
        {
            ManagementController.RemoveScheduledTask(id);
        }

        public void UpdateScheduledTask(ScheduledTask scheduledTask)
        {
            ManagementController.UpdateScheduledTask(scheduledTask);
        }

        public ScheduledTask GetScheduledTaskById(Guid id)
        {
            return ManagementController.GetScheduledTaskById(id);
        }

        public IList<ScheduledTask> GetAllScheduledTasksLight()
        {
            return ManagementController.GetAllScheduledTasksLight();
        }

        public ICollection<ScheduledTask> GetScheduledTasks()
        {
            return ManagementController.GetScheduledTasks();
        }

        /// <summary>
        /// Registered servers can be listed and removed here but not added.
        /// </summary>
        public IList<RegisteredServer> GetAllRegisteredServers()
        {
            return ManagementController.GetAllRegisteredServers();
        }

        public void RemoveRegisteredServer(Guid id)
        {
            ManagementController.RemoveRegisteredServer(id);
        }

        /// <summary>
        /// Both the id and the new name reach the controller unchecked, so a null or empty name is
        /// not rejected at this layer.
        /// </summary>
        public void UpdateInstanceName(Guid id, string newName)
        {
            ManagementController.UpdateInstanceName(id, newName);
        }

        public ServerInstance GetCurrentServerInstance()
        {
            return ManagementController.GetCurrentServerInstance();
        }

        /// <summary>
        /// The bool is forwarded without inversion, so the controller receives exactly the value
        /// the caller sent.
        /// </summary>
        public void ChangeReplicationActivityFlag(bool disable)
        {
            ManagementController.ChangeReplicationActivityFlag(disable);
        }

        /// <summary>
        /// Upload and nomenclature calls all carry the caller's RegistrationInfo, which the
        /// controller receives together with the payload.
        /// </summary>
        public bool UploadServiceRequests(List<ExternalServiceRequest> serviceRequests, RegistrationInfo registrationInfo)
        {
            return MainServerController.UploadServiceRequests(serviceRequests, registrationInfo);
        }

        public bool UploadEvents(IList<Event> events, RegistrationInfo registrationInfo)
        {
            return MainServerController.UploadEvents(events, registrationInfo);
        }

        /// <summary>
        /// The two GetNomenclature overloads differ only in how the starting point is given: a bare
        /// long minRevision or a RevisionInfo object.
        /// </summary>
        public Nomenclature GetNomenclature(long minRevision, RegistrationInfo registrationInfo)
        {
            return MainServerController.GetNomenclature(minRevision, registrationInfo);
        }

        public Nomenclature GetNomenclature(RevisionInfo revisionInfo, RegistrationInfo registrationInfo)
        {
            return MainServerController.GetNomenclature(revisionInfo, registrationInfo);
        }

        public RegistrationInfo GetUpdatedRegistrationInfo(RegistrationInfo registrationInfo)
        {
            return MainServerController.GetUpdatedRegistrationInfo(registrationInfo);
        }

        /// <summary>
        /// No null check on ids here; a null collection reaches the controller as is.
        /// </summary>
        public void ForceOfflineProcessing(ICollection<Guid> ids)
        {
            MainServerController.ForceOfflineProcessing(ids);
        }

        #endregion

        #region IPOSService members

        public Accessor GetAccessor(string identifier)
        {
            return POSController.GetAccessor(identifier);
        }

        public Accessor GetAccessorByNumber(string number)
        {
            return POSController.GetAccessorByNumber(number);
        }

        /// <summary>
        /// Till-side lookup by a string identifier, distinct from the Guid overload that goes to
        /// ManagementController.
        /// </summary>
        public Organization GetOrganization(string identifier)
        {
            return POSController.GetOrganization(identifier);
        }

        /// <summary>
        /// TransactionScopeRequired makes WCF run the call inside a TransactionScope, joining a
        /// transaction flowed from the client when the binding carries one and otherwise starting a
        /// new one. With the default auto-complete, the scope commits when the method returns
        /// normally and rolls back when it throws. No argument checks are made here, unlike
        /// Execute.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = true)]
        public ServiceResponse ExecuteTransactional(Guid id, Processable sourceDTO, Processable destinationDTO,
                                                    string operation, decimal value)
        {
            return POSController.ExecuteTransactional(id, sourceDTO, destinationDTO, operation, value);
        }

        /// <summary>
        /// Rejects a null source or destination and a null or empty operation before POSController
        /// is reached, so such requests fail with an argument exception. value is not checked, so
        /// zero or negative amounts are passed on.
        /// </summary>
        public ServiceResponse Execute(Guid id, Processable sourceDTO, Processable destinationDTO, string operation,
                                       decimal value)
        {
            if (sourceDTO == null)
            {
                throw new ArgumentNullException("sourceDTO");
            }
            if (destinationDTO == null)
            {
                throw new ArgumentNullException("destinationDTO");
            }
            if (string.IsNullOrEmpty(operation))
            {
                throw new ArgumentException("operation");
            }
            return POSController.Execute(id, sourceDTO, destinationDTO, operation, value);
        }

        /// <summary>
        /// Same guards keyed by string identifiers, except that an empty string is rejected as well
        /// as null: accessor "" throws ArgumentException naming the accessor parameter, while " "
        /// passes, because string.IsNullOrEmpty does not treat whitespace as empty.
        /// </summary>
        public ServiceResponse Execute(Guid id, string accessor, string organization, string operation, decimal value)
        {
            if (string.IsNullOrEmpty(accessor))
            {
                throw new ArgumentException("Accessor id can't be empty.", "accessor");
            }
            if (string.IsNullOrEmpty(organization))
            {
                throw new ArgumentException("Organization id can't be empty.", "organization");
            }
            if (string.IsNullOrEmpty(operation))
            {
                throw new ArgumentException("operation");
            }
            return POSController.Execute(id, accessor, organization, operation, value);
        }

        public void CreateAccessor(Accessor accessorDTO)
        {
            POSController.CreateAccessor(accessorDTO);
        }

        /// <summary>
        /// Only a null DTO is rejected; requestId is passed unchecked, including Guid.Empty.
        /// </summary>
        public bool Abort(Accessor accessorDTO, Guid requestId)
        {
            if (accessorDTO == null)
            {
                throw new ArgumentNullException("accessorDTO");
            }
            return POSController.Abort(accessorDTO, requestId);
        }

        /// <summary>
        /// Cancels by the card's external id and an amount. A null id throws, but an empty string
        /// passes the check and is handed to the controller.
        /// </summary>
        public bool Abort(string accessorExternalId, decimal value)
        {
            if (accessorExternalId == null)
            {
                throw new ArgumentNullException("accessorExternalId");
            }
            return POSController.Abort(accessorExternalId, value);
        }

        /// <summary>
        /// Same null-only guard as the Abort overloads; the result is the controller's bool.
        /// </summary>
        public bool AbortLastOperation(string accessorExternalId)
        {
            if (accessorExternalId == null)
            {
                throw new ArgumentNullException("accessorExternalId");
            }
            return POSController.AbortLastOperation(accessorExternalId);
        }

        /// <summary>
        /// No guard here: a null id and any number, including zero or negative, go straight to the
        /// controller.
        /// </summary>
        public IList<ServiceRequest> GetLastOperationsByAccessor(string accessorExternalId, bool includeNotAbortable, int number)
        {
            return POSController.GetLastOperationsByAccessor(accessorExternalId, includeNotAbortable, number);
        }

        public AuthorizedClient RequestAuthorization(string provider, string client)
        {
            return POSController.RequestAuthorization(provider, client);
        }

        /// <summary>
        /// organizationExternal is a string identifier, while the group is addressed by Guid.
        /// </summary>
        public ICollection<AuthorizedService> GetServicesForAccessorGroup(Guid accessorGroupId, string organizationExternal)
        {
            return POSController.GetServicesForAccessorGroup(accessorGroupId, organizationExternal);
        }

        #endregion

        #region IReportingService members

        /// <summary>
        /// Returns the whole history; the period variant passes from and to unchanged, so their
        /// order and inclusiveness are decided by the controller.
        /// </summary>
        public ICollection<ServiceRequest> GetServiceOperationHistory()
        {
            return ReportingController.GetServiceOperationHistory();
        }

        public ICollection<ServiceRequest> GetServiceOperationHistoryByPeriod(DateTime from, DateTime to)
        {
            return ReportingController.GetServiceOperationHistoryByPeriod(from, to);
        }

        /// <summary>
        /// Like the other report methods, this takes a report object as input and returns one of
        /// the same type; it also takes a type selector for the period grouping.
        /// </summary>
        public ExpensesPerPeriodReport GetExpensesPerPeriodReport(ExpensesPerPeriodReportType type, ExpensesPerPeriodReport settings)
        {
            return ReportingController.GetExpensesPerPeriodReport(type, settings);
        }

        public CardUsageReport GetCardUsagesReport(CardUsageReport settings)
        {
            return ReportingController.GetCardUsagesReport(settings);
        }

        public DetailedCardUsageReport GetDetailedCardUsagesReport(DetailedCardUsageReport settings)
        {
            return ReportingController.GetDetailedCardUsagesReport(settings);
        }

        public IList<EventType> GetAllEventTypes()
        {
            return ReportingController.GetAllEventTypes();
        }

        public EventsReport GetEventsReport(EventsReport report)
        {
            return ReportingController.GetEventsReport(report);
        }

        public ExternalRequestsReport GetExternalRequestsReport(ExternalRequestsReport report)
        {
            return ReportingController.GetExternalRequestsReport(report);
        }

        public OperationsListReport GetOperationsListReport(OperationsListReport report)
        {
            return ReportingController.GetOperationsListReport(report);
        }

        public CardCountersReport GetCardCountersReport(CardCountersReport report)
        {
            return ReportingController.GetCardCountersReport(report);
        }

        public ConfigurableCardCountersReport GetConfigurableCardCountersReport(ConfigurableCardCountersReport report)
        {
            return ReportingController.GetConfigurableCardCountersReport(report);
        }

        public OrganizationCountersReport GetOrganizationCountersReport(OrganizationCountersReport report)
        {
            return ReportingController.GetOrganizationCountersReport(report);
        }

        public CardTurnoverReport GetCardTurnoverReport(CardTurnoverReport report)
        {
            return ReportingController.GetCardTurnoverReport(report);
        }

        public CardOperationTurnoverReport GetCardOperationTurnoverReport(CardOperationTurnoverReport report)
        {
            return ReportingController.GetCardOperationTurnoverReport(report);
        }

        public SoldCardsReport GetSoldCardsReport(SoldCardsReport report)
        {
            return ReportingController.GetSoldCardsReport(report);
        }

        public CardUsageCountsReport GetCardUsageCountsReport(CardUsageCountsReport report)
        {
            return ReportingController.GetCardUsageCountsReport(report);
        }

        public VisitsReport GetVisitsReport(VisitsReport report)
        {
            return ReportingController.GetVisitsReport(report);
        }

        #endregion
    }
}
