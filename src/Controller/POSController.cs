/*
 * Serves point-of-sale clients over WCF: it looks up accessors and organizations, executes
 * services between two accountables, aborts earlier requests and authorizes clients together with
 * the services open to them. Public entry points first call ValidatePosServer and then run
 * repository work through the base class RunSafe helpers, which turn failures into faults carrying
 * the given messages. Executing a service runs the requested service and then, through a stack,
 * every additional service that ServiceRequestContext reports, linking each new request to the
 * request that produced it and stamping an order index. Aborting walks that parent-child tree
 * breadth first and aborts the requests in reverse order, so the root goes last.
 * ServiceRequestContext.Instance is shared state that is read after each UseService call and
 * cleared when processing ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Presentation.Assembler;
using Brarovo.Card.Presentation.DTO;
using Brarovo.Card.Presentation.Interface;
using Brarovo.Card.Presentation.Otis;
using Service = Brarovo.Card.Domain.BO.Service;

using log4net;

using ServiceResponse = Brarovo.Card.Presentation.DTO.ServiceResponse;
using ServiceRequest = Brarovo.Card.Domain.BO.ServiceRequest;
using Accessor = Brarovo.Card.Presentation.DTO.Accessor;
using Organization = Brarovo.Card.Presentation.DTO.Organization;
using ActivityStatus = Brarovo.Card.Domain.BO.ActivityStatus;
using ServerInstanceStatus = Brarovo.Card.Domain.BO.ServerInstanceStatus;
using Strategy = Brarovo.Card.Domain.BO.Strategy;

using System.ServiceModel;

namespace Brarovo.Card.Presentation.Controller
{
	/// <summary>
	/// WCF creates one controller per client session, so instance state such as ServiceListeners
	/// lasts for that session.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	public class POSController : BaseCardController, IPOSService, ICardService
	{
		#region Fields

		private static readonly ILog Log = LogManager.GetLogger(typeof(POSController));

		#endregion
		#region Properties

		/// <summary>
		/// Each listener is told about every executed and every aborted request; a null list turns
		/// notifications off.
		/// </summary>
		protected virtual IList<IPOSListener> ServiceListeners { get; set; }
		
		#endregion
        protected POSController()
		{}

		public POSController(AssemblerLocator assemblerLocator, EntitiesManager entitiesManager) : base(assemblerLocator, entitiesManager)
		{}

        #region Accessor

		/// <summary>
		/// Argument checks come before the ban check, so a null DTO is rejected even on a banned
		/// server. The runtime DTO type decides which business object is created: a card accessor
		/// DTO becomes a card accessor, and any other DTO becomes a plain accessor.
		/// </summary>
		public void CreateAccessor(Accessor accessorDTO)
		{
			if(accessorDTO == null)
			{
				throw new ArgumentNullException("accessorDTO");
			}
			ValidatePosServer();
			var cardAccessor = accessorDTO as DTO.CardAccessor;
			if(cardAccessor != null)
			{
				AddBOFromDTO<Domain.BO.CardAccessor, DTO.CardAccessor>(cardAccessor);
			}
			else
			{	
				AddBOFromDTO<Domain.BO.Accessor, Accessor>(accessorDTO);	
			}
		}

        public Accessor GetAccessor(string identifier)
        {
			if(string.IsNullOrEmpty(identifier))
			{
				throw new ArgumentNullException("identifier");
			}
            ValidatePosServer();
            Log.DebugFormat("Requested accessor {0}.", identifier);
		    Domain.BO.Accessor accessor = null;
			// RunSafe runs the lookup and turns any failure into a fault that carries the message
			// and identifier.
			RunSafe(() => accessor = Repositories.Accessor.GetUniqueByExternalId<Domain.BO.Accessor>(identifier), "Невозможно получить карту {0}.", identifier);
            if(Log.IsInfoEnabled)
			{
				Log.InfoFormat("Accessor with identifier {0} found - {1}.", identifier, accessor);
			}
			Accessor result;
        	// Only card accessors have an assembler here; any other accessor type, or a null
        	// result, fails this test and ends in the fault below.
        	if(accessor is Domain.BO.CardAccessor)
			{
				var assembler = AssemblerLocator.GetAssembler<DTO.CardAccessor, Domain.BO.CardAccessor>();
			    using (OtisHelper.InBatch())
			    {
			        result = assembler.AssembleFrom((Domain.BO.CardAccessor) accessor);
			    }
			}
			else
			{
				throw CreateFaultException(
					string.Format("Unknown accessor {0} type.", identifier),
					string.Format("Неподдерживаемый тип {0}.", identifier));
			}
			return result;
        }

		/// <summary>
		/// Unlike GetAccessor, this looks the card up directly by card number and does no type
		/// check.
		/// </summary>
		public Accessor GetAccessorByNumber(string number)
        {
			if(string.IsNullOrEmpty(number))
			{
				throw new ArgumentNullException("number");
			}
			ValidatePosServer();
            Log.DebugFormat("Requested accessor number {0}.", number);
		    Domain.BO.CardAccessor cardAccessor = null;
			RunSafe(() => cardAccessor = Repositories.CardAccessor.GetUniqueByNumber(number), "Невозможно получить карту {0}.", number);
            if(Log.IsInfoEnabled)
			{
				Log.InfoFormat("Accessor with number {0} found - {1}.", number, cardAccessor);
			}
			var assembler = AssemblerLocator.GetAssembler<DTO.CardAccessor, Domain.BO.CardAccessor>();
            Accessor result;
            using (OtisHelper.InBatch())
            {
                result = assembler.AssembleFrom(cardAccessor);
            }
			return result;
        }

		#endregion
		#region Organization

		public Organization GetOrganization(string identifier)
        {
			if(string.IsNullOrEmpty(identifier))
			{
				throw new ArgumentNullException("identifier");
			}
            ValidatePosServer();
            Log.DebugFormat("Requested organization {0}.", identifier);
		    Domain.BO.Organization organization = null;
			RunSafe(() => organization = Repositories.Organization.GetUniqueByExternalId<Domain.BO.Organization>(identifier), "Невозможно получить организацию {0}.", identifier);
            if(Log.IsInfoEnabled)
			{
				Log.InfoFormat("Organization with identifier {0} found - {1}.", identifier, organization);
			}
			var assembler = AssemblerLocator.GetAssembler<Organization, Domain.BO.Organization>();
			Organization result;
            using (OtisHelper.InBatch())
            {
                result = assembler.AssembleFrom(organization);
            }
			return result;
        }

		#endregion
		#region Service

		/// <summary>
		/// WCF runs this operation inside a transaction scope. It delegates to the virtual Execute,
		/// so any override also applies here.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = true)]
		public ServiceResponse ExecuteTransactional(Guid id, Processable sourceDTO, Processable destinationDTO, string operation, decimal value)
		{
			return Execute(id, sourceDTO, destinationDTO, operation, value);
		}

		/// <summary>
		/// The DTO Ids are used both as log text and as the keys for loading the source and
		/// destination entities.
		/// </summary>
		public virtual ServiceResponse Execute(Guid id, Processable sourceDTO, Processable destinationDTO, string operation, decimal value)
		{
			if(sourceDTO == null)
			{
				throw new ArgumentNullException("sourceDTO");
			}
			if(destinationDTO == null)
			{
				throw new ArgumentNullException("destinationDTO");
			}
			ValidatePosServer();
			return ProcessService(id, sourceDTO, destinationDTO, operation, value);
		}

		public virtual ServiceResponse Execute(Guid id, string accessor, string organization, string operation, decimal value)
		{
			if(string.IsNullOrEmpty(accessor))
			{
				throw new ArgumentException(@"Accessor id can't be empty.", "accessor");
			}
			if(string.IsNullOrEmpty(organization))
			{
				throw new ArgumentException(@"Organization id can't be empty.", "organization");
			}
			if(string.IsNullOrEmpty(operation))
			{
				throw new ArgumentException("operation");
			}
			ValidatePosServer();
			Log.DebugFormat(
				"Requested service operation {0} with source - {1}, destination - {2}, value - {3}, external request id - {4}.", 
				operation, accessor, organization, value, id);
			// The organization becomes the source of the service and the accessor its destination
			// (see the private overload below).
			return ProcessService(id, accessor, organization, operation, value);
		}

		#endregion
		#region Abort

		/// <summary>
		/// requestId is the client request id that was passed to Execute. If no stored request
		/// matches, the transacted action throws and nothing is aborted. When no exception is
		/// thrown, the method returns true.
		/// </summary>
		public virtual bool Abort(Accessor accessorDTO, Guid requestId)
		{
			if(accessorDTO == null)
			{
				throw new ArgumentNullException("accessorDTO");
			}
			ValidatePosServer();
			Log.DebugFormat("Requested service abort for accessor {0} with request {1}.", accessorDTO.Id, requestId);
			var action = new Action(() =>
				{
					ServiceRequest request = Repositories.ServiceRequest.GetByClientRequestId(requestId);
					if(request == null)
					{
						const string message = "ServiceRequest with id {0} not found";
						Log.WarnFormat(message, requestId);
						throw new BusinessProcessException("Запрашиваемая операция не найдена.");
					}
					AbortRequest(request, null);
				});
			RunSafeTransacted(action, "Не удалось отменить операцию.");
			return true;
		}

		public bool Abort(string accessorExternalId, decimal value)
		{
			if(accessorExternalId == null)
			{
				throw new ArgumentNullException("accessorExternalId");
			}
			ValidatePosServer();
			Log.DebugFormat("Requested service abort for accessor {0} with value {1}.", accessorExternalId, value);
			// Only the last active abortable request can be aborted this way, and only when its
			// stored value equals the requested one. Decimal equality compares numeric value:
			// stored 150 and requested 150.00 pass, while 149.99 raises a fault before anything is
			// aborted.
			var validator = new Action<ServiceRequest>(request =>
			                                           	{
			                                           		if(!request.Value.Equals(value))
			                                           		{
			                                           			throw CreateFaultException(
																	String.Format("Request values not equals. Stored - {0}, requested - {1}.", request.Value, value),
																	"Невозможно отменить операцию. Возможна отмена только последней финансовой операции.");
			                                           		}
			                                           	});
			return AbortLastWithValidation(null, accessorExternalId, validator);
		}

		/// <summary>
		/// Same path as the value-checked Abort, but with no validator, so any last abortable
		/// request is aborted.
		/// </summary>
		public bool AbortLastOperation(string accessorExternalId)
		{
			ValidatePosServer();
			return AbortLastWithValidation(null, accessorExternalId, null);
		}

		/// <summary>
		/// includeNotAbortable and number are passed straight to the repository. The business
		/// objects are converted to DTOs only after the transacted run has finished.
		/// </summary>
		public IList<DTO.ServiceRequest> GetLastOperationsByAccessor(string accessorExternalId, bool includeNotAbortable, int number)
		{
			ValidatePosServer();
			IList<Domain.BO.ServiceRequest> result = null;
			var action = new Action(() =>
				{
					Domain.BO.Accessor accessor = GetAccessor(null, accessorExternalId);
					result = Repositories.ServiceRequest.GetLastActiveByAccessor(accessor, includeNotAbortable, number);
				});
			RunSafeTransacted(action, "Невозможно получить список последних операций для карты {0}.", accessorExternalId);
			return new List<DTO.ServiceRequest>(ConvertBOsToDTOs<DTO.ServiceRequest, Domain.BO.ServiceRequest>(result));
		}

		#endregion
		#region Communication

		/// <summary>
		/// The provider is found as an organization and the client as an accessor. On success
		/// FillClient fires the success event; on any failure the failure event fires and the
		/// exception is rethrown.
		/// </summary>
		public AuthorizedClient RequestAuthorization(string providerId, string clientId)
		{
			if(string.IsNullOrEmpty(providerId))
			{
				throw new ArgumentException(@"Provider id can't be empty.", "providerId");
			}
			if(string.IsNullOrEmpty(clientId))
			{
				throw new ArgumentException(@"Client id can't be empty.", "clientId");
			}
			ValidatePosServer();
			Log.DebugFormat("Requested authorization for provider [{0}] and client [{1}].", providerId, clientId);
			var authClient = new AuthorizedClient();
            Domain.BO.Organization organization = null;
            Domain.BO.Accessor accessor = null;
			try 
			{
                RunSafe(() => 
				            {
				            	IOrganizationRepository organizationRepository = Repositories.Organization;
                                IAccessorRepository accessorRepository = Repositories.Accessor;

                                organization = organizationRepository.GetUniqueByExternalId<Domain.BO.Organization>(providerId);
                                Log.DebugFormat("Provider found - {0}", organization);
                                try
                                {
                                    // A client id that is not an accessor external id is tried
                                    // again as a card number, so POS clients can send either
                                    // value.
                                    accessor = accessorRepository.GetFirstActiveOrNotDeletedByExternalId(clientId);
                                    Log.DebugFormat("Counteragent found by ExternalId - {0}", accessor);
                                }
                                catch(DataAccessException)
                                {
                                    Log.Debug("Counteragent not found by ExternalId, try to find by card number");
                                    accessor = Repositories.CardAccessor.GetUniqueByNumber(clientId);
                                    Log.DebugFormat("Counteragent found by card number - {0}", accessor);
                                }
                                FillClient(organization,accessor, authClient);
				            }, "Авторизация не пройдена для карты {0}.", clientId);
			}
			catch(Exception)
			{
				// organization and accessor are still null here if the failure happened before
				// they were found; the event receives them as they are, together with the raw ids.
				EntitiesManager.EventsProcessor.FireAuthorizationFailure(organization, accessor, providerId, clientId);
				throw;
			}
			return authClient;
		}

		/// <summary>
		/// The result is tied to a card group and not to a specific card, so MaxLimit and UsesLeft
		/// are left null. An empty Guid is rejected as a missing group.
		/// </summary>
		public ICollection<AuthorizedService> GetServicesForAccessorGroup(Guid accessorGroupId, string organizationExternal)
		{
			if(string.IsNullOrEmpty(organizationExternal))
			{
				throw new ArgumentException(@"Organization id can't be empty.", "organizationExternal");
			}
			if(Guid.Empty.Equals(accessorGroupId))
			{
				throw new ArgumentException(@"Accessor Group id can't be empty.", "accessorGroupId");
			}
			ValidatePosServer();

			var result = new List<AuthorizedService>();
			RunSafe(() =>
						{
							Accountable organization = Repositories.Organization.GetUniqueByExternalId<Domain.BO.Organization>(organizationExternal);
							var accessorGroup = EntitiesManager.GetById<Domain.BO.AccessorGroup>(accessorGroupId);
							ICollection<Service> services = Repositories.Service.GetAcceptableServices(accessorGroup, organization);
							Log.DebugFormat("Services found - {0}", services.Count);

							result.AddRange(services.Select(service => new AuthorizedService
								                                            {
									                                            MaxLimit = null,
									                                            UsesLeft = null,
									                                            Name = service.Name,
																				External = service.ExternalId
								                                            }));
						}, "Failed retrieving services for accessor group.", 
						"Ошибка при получении операций по типу карты.");
			return result;
		}

		#endregion
		#region ProcessService

		/// <summary>
		/// This convenience overload uses Guid.Empty as the request id and passes no additional
		/// actions.
		/// </summary>
		public virtual Domain.BO.ServiceResponse ProcessService(Service service, Accountable source, Accountable destination, decimal value)
		{
			return ProcessService(Guid.Empty, service, source, destination, value, null);
		}

		public virtual Domain.BO.ServiceResponse ProcessService(Guid id, Guid operationId, Accountable source, Accountable destination, decimal value, ICollection<Action<ServiceRequest>> additionalActions)
		{
			var service = EntitiesManager.GetById<Service>(operationId);
			Log.DebugFormat("Executing service {0} with source - {1}, destination - {2}, value - {3}.", service, source, destination, value);
			return ProcessService(id, service, source, destination, value, additionalActions);
		}

		/// <summary>
		/// Runs the requested service and then drains the follow-up services it triggers. Only the
		/// first response is returned; the responses of follow-up services are discarded.
		/// </summary>
		public virtual Domain.BO.ServiceResponse ProcessService(Guid id, Service service, Accountable source, Accountable destination, decimal value,
			ICollection<Action<ServiceRequest>> additionalActions)
		{
			try
			{
				Log.DebugFormat("Executing service {0} with source - {1}, destination - {2}, value - {3}.", service, source, destination, value);
				var response = ExecuteService(service, source, destination, value, id, additionalActions, null);
				if(response == null)
				{
					var msg = string.Format("Service {0} didn't created response.", service);
					throw CreateFaultException(msg, string.Format("Не получен результат выполнения {0}.", service));
				}
				// processedServices stops any service from running twice in one call, even when
				// follow-up services point back at each other.
				var processedServices = new List<Service> { service };
				var taskQueue = new Stack<ServiceProcessingTask>();
				AddNewTasks(processedServices, taskQueue);
				var order = 0;
				while(taskQueue.Count > 0)
				{
					// This runs for every task that is popped, including tasks that are then
					// skipped because their service was already processed.
					ServiceRequestContext.Instance.ClearServiceInfo();
					ServiceProcessingTask task = taskQueue.Pop();
					Service addition = task.Service;
					if(!processedServices.Contains(addition))
					{
						// order counts only the follow-ups that actually run, starting at 0. The
						// main request gets no OrderIndex action from this method.
						IEnumerable<Action<ServiceRequest>> actions = GetActionsWithIndexIncrease(additionalActions, order);
						order++;
						// Non-financial follow-ups run with a value of zero. For example, with a
						// value of 500 a financial follow-up also gets 500, and a non-financial
						// one gets 0.
						decimal sum = addition.IsFinancial() ? value : 0;
						ExecuteService(addition, source, destination, sum, id, actions, task.ParentRequest);
						processedServices.Add(addition);
						AddNewTasks(processedServices, taskQueue);
					}
				}
				return response;
			}
			finally
			{
				// The shared context is cleared even when a service throws, so the next call does
				// not see stale state.
				ServiceRequestContext.Instance.Clear();
			}
		}

		#endregion
		#region AbortRequest

		public virtual void AbortRequest(Guid serviceRequestId, IEnumerable<Action<ServiceRequest>> additionalActions)
		{
			var request = EntitiesManager.GetById<ServiceRequest>(serviceRequestId);
			AbortRequest(request, additionalActions);
		}

		#endregion
		#region Protected methods

		/// <summary>
		/// Only a POS-type server whose instance status is Banned is refused; every other server
		/// type goes on.
		/// </summary>
		private void ValidatePosServer()
		{
			if(EntitiesManager.ServerType == ServerType.POS && EntitiesManager.InstanceStatus == ServerInstanceStatus.Banned)
			{
				throw CreateBanException(EntitiesManager.InstanceName, EntitiesManager.BanReason);
			}
		}

        /// <summary>
        /// A given accessorId takes precedence; the external id is used only when accessorId is
        /// null.
        /// </summary>
        protected virtual Domain.BO.Accessor GetAccessor(Guid? accessorId, string accessorExternalId)
        {
			return accessorId == null ? Repositories.Accessor.GetUniqueByExternalId<Domain.BO.Accessor>(accessorExternalId) : EntitiesManager.GetById<Domain.BO.Accessor>(accessorId.Value);
		}

		#endregion
		#region Private methods

		private ServiceResponse ProcessService(Guid id, Processable sourceDTO, Processable destinationDTO, string operation, decimal value)
		{
			// The lookups are wrapped in delegates so that they run inside the transacted scope
			// opened by the shared overload.
			return ProcessService(id, sourceDTO.Id.ToString(), destinationDTO.Id.ToString(), operation, value,
			                      () => EntitiesManager.GetById<Accountable>(sourceDTO.Id),
								  () => EntitiesManager.GetById<Accountable>(destinationDTO.Id));
		}

		private ServiceResponse ProcessService(Guid id, string accessor, string organization, string operation, decimal value)
		{
			return ProcessService(id, organization, accessor, operation, value,
			                      () => Repositories.Organization.GetUniqueByExternalId<Domain.BO.Organization>(organization),
			                      () => Repositories.Accessor.GetUniqueByExternalId<Domain.BO.Accessor>(accessor));
		}

		/// <summary>
		/// The service is resolved first by external mapping and then by external id. This lookup
		/// happens outside RunSafeTransactedScoped, so its failures are not wrapped with that
		/// message.
		/// </summary>
		private ServiceResponse ProcessService(Guid id, string source, string destination, string operation, decimal value, 
			Func<Accountable> sourceFunc, Func<Accountable> destFunc)
		{
			if(string.IsNullOrEmpty(operation))
			{
				throw new ArgumentException("operation");
			}
			Log.DebugFormat(
				"Requested service operation {0} with source - {1}, destination - {2}, value - {3}, external request id - {4}.", 
				operation, source, destination, value, id);
			Domain.BO.ServiceResponse response = null;
			IServiceRepository repository = Repositories.Service;
			var service = repository.GetUniqueFromMapping(operation) ??
			              repository.GetUniqueByExternalId<Service>(operation);
			var action = new Action(() =>
				{
					// sourceFunc and destFunc are called here, inside the scoped transaction.
					response = ProcessService(id, service, sourceFunc(), destFunc(), value, null);
				});
			RunSafeTransactedScoped(action, "Невозможно выполнить операцию {0}.", service);
			// The response is converted to a DTO after the transacted scope has finished.
			var converter = AssemblerLocator.GetAssembler<ServiceResponse, Domain.BO.ServiceResponse>();
		    ServiceResponse result;
            using (OtisHelper.InBatch())
            {
                result = converter.AssembleFrom(response);
            }
		    return result;
		}

		/// <summary>
		/// UseService leaves the request it created in the shared context, and that request is read
		/// back here. A follow-up request is linked to its parent and saved before the additional
		/// actions and the listeners see it.
		/// </summary>
		private Domain.BO.ServiceResponse ExecuteService(Service service, Accountable source, Accountable destination, decimal value, Guid id,
			IEnumerable<Action<ServiceRequest>> additionalActions, ServiceRequest parentRequest)
		{
			var context = ServiceRequestContext.Instance;
			Domain.BO.ServiceResponse response = service.UseService(source, destination, value, id);
			ServiceRequest request = context.ServiceRequest;
			if(parentRequest != null)
			{
				request.ParentRequest = parentRequest;
				request.SaveOrUpdate();
			}
			InvokeAdditionalActions(additionalActions, request);
			if(ServiceListeners != null)
			{
				foreach(var listener in ServiceListeners)
				{
					listener.ServiceProcessed(request, ServiceRequestContext.Instance);
				}
			}
			return response;
		}

		/// <summary>
		/// The caller's actions are copied into a new list, so the caller's collection is never
		/// modified. One more action is appended that sets OrderIndex; with orderIndex 2, it sets
		/// OrderIndex to 2 after the caller's actions have run.
		/// </summary>
		private static IEnumerable<Action<ServiceRequest>> GetActionsWithIndexIncrease(IEnumerable<Action<ServiceRequest>> additionalActions, int orderIndex)
		{
			var result = new List<Action<ServiceRequest>>();
			if(additionalActions != null)
			{
				result.AddRange(additionalActions);
			}
			result.Add(sr => sr.OrderIndex = orderIndex);
			return result;
		}

		/// <summary>
		/// Queues the additional services from the context that have not been processed yet, each
		/// parented to the request that was just created. Reversing before pushing keeps the listed
		/// order when popping: for [A, B, C] the pushes are C, B, A, so A is popped first. Whatever
		/// A adds is pushed on top of B, so the traversal is depth first.
		/// </summary>
		private static void AddNewTasks(ICollection<Service> processedServices, Stack<ServiceProcessingTask> tasks)
		{
			ServiceRequestContext context = ServiceRequestContext.Instance;
			IEnumerable<ServiceProcessingTask> newTasks =
				context.AdditionalServices.
					Where(service => !processedServices.Contains(service)).
					Select(service => new ServiceProcessingTask {ParentRequest = context.ServiceRequest, Service = service}).
					Where(task => !tasks.Contains(task)).
					Reverse();
			foreach(ServiceProcessingTask task in newTasks)
			{
				tasks.Push(task);
			}
		}

		private static void InvokeAdditionalActions(IEnumerable<Action<ServiceRequest>> additionalActions, ServiceRequest request)
		{
			if(additionalActions != null)
			{
				foreach(var action in additionalActions)
				{
					action(request);
				}
			}
		}

		/// <summary>
		/// The validator runs before anything is aborted, so it can veto the abort by throwing. Any
		/// failure is wrapped with the request, which is still null if the failure happened before
		/// the request was found.
		/// </summary>
		protected bool AbortLastWithValidation(Guid? accessorId, string accessorExternalId, Action<ServiceRequest> validator)
		{
			ServiceRequest request = null;
			var action = new Action(() =>
				{
					Domain.BO.Accessor accessor = GetAccessor(accessorId, accessorExternalId);
					request = Repositories.ServiceRequest.GetLastActiveAbortableByAccessor(accessor);
					if(request == null)
					{
						var codeMessage =
							string.Format("Cannot find last financial operation for accessor {0}.", accessor.Id);
						throw CreateFaultException(codeMessage,
						                           string.Format("Финансовая операция для средства доступа {0} не найдена.", accessor.ExternalId));
					}
					if(validator != null)
					{
						validator(request);
					}
					AbortRequest(request, null);
				});
			try
			{
				EntitiesManager.RunTransactedScoped(action);
			}
			catch(Exception e)
			{
				throw WrapException(e, "Невозможно отменить {0}.", request);
			}
			return true;
		}

		/// <summary>
		/// Collects the request and all its descendants breadth first, with each set of children
		/// sorted by OrderIndex. Requests already collected are skipped. Reversing the list aborts
		/// the last-found requests first and the root last. For example, root R with children A (0)
		/// and B (1), where A has child A1, is collected as R, A, B, A1 and aborted as A1, B, A, R.
		/// </summary>
		public virtual void AbortRequest(ServiceRequest request, IEnumerable<Action<ServiceRequest>> additionalActions)
		{
			var abortedRequests = new List<ServiceRequest>();
			IServiceRequestRepository repository = Repositories.ServiceRequest;
			var requestsToAbort = new List<ServiceRequest>();
			List<ServiceRequest> searchRequests;
			for(var currentRequests = new List<ServiceRequest> { request }; currentRequests.Count > 0; currentRequests = searchRequests)
			{
				searchRequests = new List<ServiceRequest>();
				foreach(ServiceRequest r in currentRequests.Where(r => !requestsToAbort.Contains(r)))
				{
					requestsToAbort.Add(r);
					var childRequests = new List<ServiceRequest>(repository.GetChildRequests(r));
					childRequests.Sort((x, y) => x.OrderIndex - y.OrderIndex);
					searchRequests.AddRange(childRequests);
				}
			}
			requestsToAbort.Reverse();
			foreach(ServiceRequest toAbort in requestsToAbort.Where(toAbort => !abortedRequests.Contains(toAbort)))
			{
				ExecuteRequestAbort(toAbort, additionalActions);
				abortedRequests.Add(toAbort);
			}
		}

		/// <summary>
		/// The request is put into the shared context so that listeners see it as the current
		/// request. It is then aborted and saved before the additional actions and listeners run.
		/// </summary>
		protected virtual void ExecuteRequestAbort(ServiceRequest request, IEnumerable<Action<ServiceRequest>> additionalActions)
		{
			ServiceRequestContext context = ServiceRequestContext.Instance;
			context.ServiceRequest = request;
			request.Abort();
			request.SaveOrUpdate();
			InvokeAdditionalActions(additionalActions, request);
			if(ServiceListeners != null)
			{
				foreach(var listener in ServiceListeners)
				{
					listener.ServiceAborted(request, context);
				}
			}
		}

        /// <summary>
        /// Each available service gets its own remaining limit and number of uses for this
        /// accessor. The success event fires only after the whole client has been built.
        /// </summary>
        protected virtual void FillClient(Domain.BO.Organization organization, Domain.BO.Accessor accessor, AuthorizedClient authClient)
        {
	        ICollection<Service> services = Repositories.Service.GetAcceptableServices(organization, accessor);
            Log.DebugFormat("Services found - {0}", services.Count);
	        FillAuthorizedClient(authClient, accessor);
            authClient.AvailableServices = new List<AuthorizedService>();
            using(OtisHelper.InBatch())
	        {
                foreach (var service in services)
                {
                    var authService = new AuthorizedService
	                    {
	                        MaxLimit = GetLeftMinValue(service, accessor),
	                        UsesLeft = GetLeftUsesValue(service, accessor),
	                        Name = service.Name,
	                        External = service.ExternalId,
	                        ExternalMapping = service.ExternalMapping != null ? service.ExternalMapping.ToArray() : null
	                    };
                    authClient.AvailableServices.Add(authService);
                    Log.DebugFormat("auth service found: {0}", authService);
                }
            }
            EntitiesManager.EventsProcessor.FireAuthorizationSuccess(organization, accessor);
        }

		/// <summary>
		/// A missing owner or group gives an empty string. Activated is true for every status
		/// except NOT_ACTIVE, so NOT_DEFINED also counts as activated. State stays unset for any
		/// status other than the three handled below.
		/// </summary>
		private static void FillAuthorizedClient(AuthorizedClient authClient, Domain.BO.Accessor accessor)
		{
			Domain.BO.Client owner = accessor.GetActiveOwner();
			authClient.Name = owner != null ? owner.Name : "";
			authClient.AccessorNumber = accessor.ExternalId;
			authClient.AccessorType = accessor.Group != null ? accessor.Group.Name : "";
			authClient.Activated = accessor.Activity != ActivityStatus.NOT_ACTIVE;
			authClient.DeactivationDate = accessor.DeactivationDate;
			switch (accessor.Activity)
			{
				case ActivityStatus.ACTIVE:
					authClient.State = AuthorizedActivityStatus.ACTIVE;
					break;
				case ActivityStatus.NOT_DEFINED:
					authClient.State = AuthorizedActivityStatus.NOT_DEFINED;
					break;
				case ActivityStatus.NOT_ACTIVE:
					authClient.State = AuthorizedActivityStatus.NOT_ACTIVE;
					break;
			}
			IList<AccountableCounter> counters = accessor.GetActiveCounters();
			if(counters != null)
			{
				authClient.CounterValues = new Dictionary<string, decimal>();
				// Counters with a null code are skipped, and for duplicate codes only the first
				// counter's value is kept.
				foreach (AccountableCounter counter in counters.Where(counter => counter.Code != null && !authClient.CounterValues.ContainsKey(counter.Code)))
				{
					authClient.CounterValues.Add(counter.Code, counter.GetValidatedValue());
				}
			}
		}

		/// <summary>
		/// Returns the smallest remaining limit among active financial strategies that accept the
		/// accountable as a source; if no such strategy gives a value, it returns null. For
		/// example, with 300 and 120 left on two strategies the result is 120.
		/// </summary>
		private static decimal? GetLeftMinValue(Service service, Accountable accountable)
		{
            decimal? result = null;
            foreach (Strategy strategy in service.GetActiveStrategies())
            {
                if (strategy.IsFinancial && strategy.IsAcceptableSource(accountable))
                {
                    decimal? minValue = CountersUtil.GetLeftMinValue(strategy.GetCode(), strategy.GetSourceAccount(accountable), true);
                    if (minValue != null && (result == null || minValue < result))
                    {
                        result = minValue;
                    }
                }
            }
            return result;
		}

		/// <summary>
		/// The number of uses left is read from the counter keyed by the service's upper-case id.
		/// </summary>
		private static decimal? GetLeftUsesValue(Service service, ICountable<AccountableCounter> accountable)
		{
			return CountersUtil.GetLeftMaxValue(service.GetStringUpperId(), accountable);
		}

		#endregion
	}
}
