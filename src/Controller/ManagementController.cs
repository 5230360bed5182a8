/*
 * Exposes a per-session management service that creates, updates, removes and reads card-system
 * entities by handing each call to generic helpers inherited from BaseCardController, which map
 * between presentation DTOs and Domain.BO business objects. Accessor calls check whether the DTO
 * is a CardAccessor so that the matching DTO/BO pair is used. Group card creation builds
 * CardAccessor objects in memory, then passes them to CardsImporter.AddCards through
 * RunSafeTransacted, optionally with per-card operations that run through PosController.
 * Server-registry calls compare ids with EntitiesManager.InstanceId so the local instance is
 * handled apart from the others, and two extension classes summarise a Nomenclature or
 * RegistrationInfo for sizes and log lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using JetBrains.Annotations;
using log4net;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.BO.Mapping;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Presentation.Assembler;
using Brarovo.Card.Presentation.DTO;
using Brarovo.Card.Presentation.Helpers;
using Brarovo.Card.Presentation.Interface;
using Brarovo.Card.Presentation.Otis;

namespace Brarovo.Card.Presentation.Controller
{
    /// <summary>
    /// Extension helpers that reduce a Nomenclature or RegistrationInfo to a number or a short text
    /// for logging.
    /// </summary>
    internal static class ToStringExtensions
    {
        /// <summary>
        /// Sums the Count of every non-null collection, so a null collection counts as zero.
        /// SystemServicesRegister is a single object and adds one when present. Example: 3 clients,
        /// null Organizations, 2 cards and a register give 3 + 2 + 1 = 6.
        /// </summary>
        public static int GetSize([NotNull] this Nomenclature nomenclature)
        {
            int result = 0;

            if(nomenclature.Clients != null)
            {
                result += nomenclature.Clients.Count;
            }
            if(nomenclature.Organizations != null)
            {
                result += nomenclature.Organizations.Count;
            }
            if(nomenclature.AccountTypes != null)
            {
                result += nomenclature.AccountTypes.Count;
            }
            if(nomenclature.AccessorGroups != null)
            {
                result += nomenclature.AccessorGroups.Count;
            }
            if(nomenclature.Cards != null)
            {
                result += nomenclature.Cards.Count;
            }
            if(nomenclature.OtherAccessors != null)
            {
                result += nomenclature.OtherAccessors.Count;
            }
            if(nomenclature.Services != null)
            {
                result += nomenclature.Services.Count;
            }
            if(nomenclature.ServiceTypes != null)
            {
                result += nomenclature.ServiceTypes.Count;
            }
            if(nomenclature.CounterTypes != null)
            {
                result += nomenclature.CounterTypes.Count;
            }
            if(nomenclature.ScheduledTasks != null)
            {
                result += nomenclature.ScheduledTasks.Count;
            }
            // The register is counted as one item, not as a collection.
            if(nomenclature.SystemServicesRegister != null)
            {
                result++;
            }
            return result;
        }

        /// <summary>
        /// Appends a " Name:count" fragment only for collections that are non-null and non-empty,
        /// so an empty nomenclature yields an empty string. Example: 2 cards plus a register give "
        /// Cards:2 SystemServicesRegister:1", with the leading space kept.
        /// </summary>
        public static string ToLogString([NotNull] this Nomenclature nomenclature)
        {
            var sb = new StringBuilder();

            // The Any() check keeps empty collections out of the log line, while GetSize simply
            // adds zero for them.
            if(nomenclature.Clients != null && nomenclature.Clients.Any())
            {
                sb.Append(" Client:" + nomenclature.Clients.Count);
            }

            if(nomenclature.Organizations != null && nomenclature.Organizations.Any())
            {
                sb.Append(" Organizations:" + nomenclature.Organizations.Count);
            }
            if(nomenclature.AccountTypes != null && nomenclature.AccountTypes.Any())
            {
                sb.Append(" AccountTypes:" + nomenclature.AccountTypes.Count);
            }
            if(nomenclature.AccessorGroups != null && nomenclature.AccessorGroups.Any())
            {
                sb.Append(" AccessorGroups:" + nomenclature.AccessorGroups.Count);
            }
            if(nomenclature.Cards != null && nomenclature.Cards.Any())
            {
                sb.Append(" Cards:" + nomenclature.Cards.Count);
            }
            if(nomenclature.OtherAccessors != null && nomenclature.OtherAccessors.Any())
            {
                sb.Append(" OtherAccessors:" + nomenclature.OtherAccessors.Count);
            }
            if(nomenclature.Services != null && nomenclature.Services.Any())
            {
                sb.Append(" Services:" + nomenclature.Services.Count);
            }
            if(nomenclature.ServiceTypes != null && nomenclature.ServiceTypes.Any())
            {
                sb.Append(" ServiceTypes:" + nomenclature.ServiceTypes.Count);
            }
            if(nomenclature.CounterTypes != null && nomenclature.CounterTypes.Any())
            {
                sb.Append(" CounterTypes:" + nomenclature.CounterTypes.Count);
            }
            if(nomenclature.ScheduledTasks != null && nomenclature.ScheduledTasks.Any())
            {
                sb.Append(" ScheduledTasks:" + nomenclature.ScheduledTasks.Count);
            }
            if(nomenclature.SystemServicesRegister != null)
            {
                sb.Append(" SystemServicesRegister:1");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Puts the five registration fields into one line. A null InstanceName or BanReason is
        /// written as empty text by string.Format.
        /// </summary>
        public static string ToLogString([NotNull] this RegistrationInfo registrationInfo)
        {
            return string.Format("InstanceId:{0} InstanceName:{1} Version:{2} IsBanned:{3} BanReason:{4}",
                                 registrationInfo.InstanceId, registrationInfo.InstanceName, registrationInfo.Version,
                                 registrationInfo.IsBanned, registrationInfo.BanReason);
        }
    }

    /// <summary>
    /// PerSession makes WCF keep one controller instance per client session, so instance state such
    /// as PosController lives as long as that session.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ManagementController : BaseCardController, IManagementService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ManagementController));

        /// <summary>
        /// Protected parameterless constructor that bypasses the constructor taking the assembler
        /// locator and entities manager. It is reachable only from subclasses.
        /// </summary>
        protected ManagementController() {}

        public ManagementController(AssemblerLocator assemblerLocator, Domain.BO.EntitiesManager entitiesManager)
            : base(assemblerLocator, entitiesManager)
        { }

        /// <summary>
        /// This class never assigns the property, yet ExecuteOperationsForAccessor dereferences it.
        /// It must therefore hold a controller before any group operation that has service
        /// descriptions.
        /// </summary>
        protected virtual POSController PosController { get; set; }

        /// <summary>
        /// Account types and service types are read through GetAllBOAsDTO. Most other entity types
        /// here use the Light variant.
        /// </summary>
        public ICollection<AccountType> GetAccountTypes()
        {
            return GetAllBOAsDTO<AccountType, Domain.BO.AccountType>();
        }

        public void AddAccountType(AccountType accountTypeDTO)
        {
            AddBOFromDTO<Domain.BO.AccountType, AccountType>(accountTypeDTO);
        }

        public void RemoveAccountType(Guid id)
        {
            RemoveBO<Domain.BO.AccountType>(id, "Невозможно удалить тип счета.");
        }

        public void UpdateAccountType(AccountType accountTypeDTO)
        {
            UpdateBOFromDTO<Domain.BO.AccountType, AccountType>(accountTypeDTO);
        }

        public void AddAccessorGroup(AccessorGroup accessorGroupDTO)
        {
            AddBOFromDTO<Domain.BO.AccessorGroup, AccessorGroup>(accessorGroupDTO);
        }

        public void RemoveAccessorGroup(Guid id)
        {
            RemoveBO<Domain.BO.AccessorGroup>(id, "Невозможно удалить тип карты.");
        }

        public void UpdateAccessorGroup(AccessorGroup accessorGroupDTO)
        {
            UpdateBOFromDTO<Domain.BO.AccessorGroup, AccessorGroup>(accessorGroupDTO);
        }

        public IList<AccessorGroup> GetAllAccessorGroupsLight()
        {
            return GetAllBOAsDTOLight<AccessorGroup, Domain.BO.AccessorGroup>();
        }

        public AccessorGroup GetAccessorGroup(Guid id)
        {
            return GetDTOById<AccessorGroup, Domain.BO.AccessorGroup>(id);
        }

        public void AddOrganization(Organization organizationDTO)
        {
            AddBOFromDTO<Domain.BO.Organization, Organization>(organizationDTO);
        }

        public void RemoveOrganization(Guid id)
        {
            RemoveBO<Domain.BO.Organization>(id, "Невозможно удалить организацию.");
        }

        public void UpdateOrganization(Organization organizationDTO)
        {
            UpdateBOFromDTO<Domain.BO.Organization, Organization>(organizationDTO);
        }

        public IList<Organization> GetAllOrganizationsLight()
        {
            return GetAllBOAsDTOLight<Organization, Domain.BO.Organization>();
        }

        public Organization GetOrganization(Guid id)
        {
            return GetDTOById<Organization, Domain.BO.Organization>(id);
        }

        /// <summary>
        /// The runtime type decides the mapping. A CardAccessor DTO, or any subclass of it, goes
        /// through the CardAccessor pair so its card-specific data reaches the domain object. Every
        /// other accessor is mapped as a plain Accessor.
        /// </summary>
        public void AddAccessor(Accessor accessorDTO)
        {
            var cardAccessor = accessorDTO as CardAccessor;
            if(cardAccessor != null)
            {
                AddBOFromDTO<Domain.BO.CardAccessor, CardAccessor>(cardAccessor);
            }
            else
            {
                AddBOFromDTO<Domain.BO.Accessor, Accessor>(accessorDTO);
            }
        }

        /// <summary>
        /// Splits the input by runtime type so that each DTO/BO pair gets a single AddBOsFromDTOs
        /// call. Input order is not kept across types: card accessors are added first. Example:
        /// [plain, card, plain] gives one call with 1 card, then one call with 2 plain accessors.
        /// </summary>
        public void AddAccessors(ICollection<Accessor> accessorDTOs)
        {
            if(null == accessorDTOs)
            {
                throw new ArgumentNullException("accessorDTOs");
            }

            ICollection<CardAccessor> cardAccessorList = new List<CardAccessor>();
            ICollection<Accessor> accessorList = new List<Accessor>();

            foreach(var accessorDTO in accessorDTOs)
            {
                // A null element is not a CardAccessor, so it lands in accessorList.
                var cardAccessor = accessorDTO as CardAccessor;
                if(null != cardAccessor)
                {
                    cardAccessorList.Add(cardAccessor);
                }
                else
                {
                    accessorList.Add(accessorDTO);
                }
            }

            // An empty sublist is skipped, so no mapping call is made for a type that is absent.
            if(cardAccessorList.Count > 0)
            {
                AddBOsFromDTOs<Domain.BO.CardAccessor, CardAccessor>(cardAccessorList);
            }
            if(accessorList.Count > 0)
            {
                AddBOsFromDTOs<Domain.BO.Accessor, Accessor>(accessorList);
            }
        }

        /// <summary>
        /// Removal always uses the base Accessor type, so one id lookup covers card and non-card
        /// accessors alike.
        /// </summary>
        public void RemoveAccessor(Guid id)
        {
            RemoveBO<Domain.BO.Accessor>(id, "Невозможно удалить средство доступа");
        }

        /// <summary>
        /// Uses the same type branching as AddAccessor, so card accessors keep their card-specific
        /// fields on update.
        /// </summary>
        public void UpdateAccessor(Accessor accessorDTO)
        {
            var cardAccessor = accessorDTO as CardAccessor;
            if(cardAccessor != null)
            {
                UpdateBOFromDTO<Domain.BO.CardAccessor, CardAccessor>(cardAccessor);
            }
            else
            {
                UpdateBOFromDTO<Domain.BO.Accessor, Accessor>(accessorDTO);
            }
        }

        public IList<CardAccessor> GetAllCardAccessorsLight()
        {
            return GetAllBOAsDTOLight<CardAccessor, Domain.BO.CardAccessor>();
        }

        public CardAccessor GetCardAccessor(Guid id)
        {
            return GetDTOById<CardAccessor, Domain.BO.CardAccessor>(id);
        }

        public void GroupAddAccessors(GroupAccessorsCreationConfig config)
        {
            GroupAddWithAdditionalActions(config, null);
        }

        /// <summary>
        /// Builds config.NumberOfAccessors new cards in memory, deriving each number and track from
        /// the config and the loop index through GroupEditUtil. A zero or negative count leaves the
        /// list empty, and that empty list is still passed to AddCards. additionalActions may be
        /// null.
        /// </summary>
        protected void GroupAddWithAdditionalActions(GroupAccessorsCreationConfig config, IList<Action<Domain.BO.CardAccessor>> additionalActions)
        {
            Log.DebugFormat("Trying to add group of cards: {0}", config);

            var accessors = new List<Domain.BO.CardAccessor>();
            // An activated batch gets ACTIVE status and no ActivationDate. Otherwise the cards are
            // NOT_ACTIVE and carry config.ActivationDate as their deferred activation date.
            var activityStatus = config.Activate ? Domain.BO.ActivityStatus.ACTIVE : Domain.BO.ActivityStatus.NOT_ACTIVE;
            var cardActivationDate = config.Activate ? null : config.ActivationDate;
            // Captured once, so every card in the batch shares the same local CreationDate.
            var creationDate = DateTime.Now;

            for(int i = 0; i < config.NumberOfAccessors; i++)
            {
                var cardAccessor = new Domain.BO.CardAccessor
                    {
                        Number = GroupEditUtil.GetCardNumber(config, i),
                        ExternalId = GroupEditUtil.GetCardTrack(config, i),
                        Activity = activityStatus,
                        ActivationDate = cardActivationDate,
                        CreationDate = creationDate,
                        TimeToLive = config.TimeToLive,
                        UseParentValidators = config.UseParentValidators
                    };
                accessors.Add(cardAccessor);
            }

            // Persisting, including the group assignment by config.GroupId and any per-card
            // actions, happens inside this one RunSafeTransacted call. The Russian text is the
            // error message for a failure.
            RunSafeTransacted(() => CardsImporter.AddCards(EntitiesManager, config.GroupId, accessors, additionalActions),
                              "Ошибка при групповом добавлении карт.");
        }

        /// <summary>
        /// Wraps the service descriptions in a single per-card action that runs
        /// ExecuteOperationsForAccessor on each created card. Services are formatted into the debug
        /// line first. With null or empty services the log shows nothing, and the action still runs
        /// but returns at once.
        /// </summary>
        public void GroupAddAccessors(GroupAccessorsCreationConfig config, IList<GroupServiceExecutionDescription> services)
        {
            Action<Domain.BO.CardAccessor> doOps = delegate(Domain.BO.CardAccessor accessor)
            {
                ExecuteOperationsForAccessor(services, accessor);
            };
            var sb = new StringBuilder();
            if(services != null && services.Count > 0)
            {
                foreach(var service in services)
                {
                    sb.AppendFormat("service {0}, value {1}, org {2};", service.ServiceExternalId, service.Value, service.OrganizationExternalId);
                }
            }
            Log.DebugFormat("Adding cards with operations: {0}", sb);
            GroupAddWithAdditionalActions(config, new[] {doOps});
        }

        /// <summary>
        /// Constructs the importer with the cards and filter, then passes its Import method to
        /// CallSafe. The int that Import returns is passed back to the caller.
        /// </summary>
        public int ImportCards(IList<CardImportInfo> cards, FilterType filterType)
        {
            return CallSafe(new CardsImporter(cards, EntitiesManager, filterType).Import, "Ошибка импорта карт");
        }

        public void UpdateCardsByImportInfo(IList<CardImportInfo> cards, AssociationStrategy associationStrategy)
        {
            RunSafe(new CardsUpdater(cards, EntitiesManager, associationStrategy).UpdateCards, "Ошибка обновления карт");
        }

        /// <summary>
        /// For each description, resolves the service and the organization by their external ids,
        /// then asks PosController to process the service for the accessor with the given value.
        /// The position of the description in the list becomes the OrderIndex of the top-level
        /// request it produces.
        /// </summary>
        protected virtual void ExecuteOperationsForAccessor(IList<GroupServiceExecutionDescription> services, Domain.BO.Accessor accessor)
        {
            // A null list means there is nothing to run for this accessor.
            if(services == null)
            {
                return;
            }
            int index = 0;
            foreach(var service in services)
            {
                var serv = Repositories.Service.GetUniqueByExternalId<Domain.BO.Service>(service.ServiceExternalId);
                var org = Repositories.Organization.GetUniqueByExternalId<Domain.BO.Organization>(service.OrganizationExternalId);
                // Copying the counter gives each delegate its own value. index is declared outside
                // the loop, so capturing it directly would make every delegate read its final
                // value.
                var idx = index;
                Action<Domain.BO.ServiceRequest> additionalAction = delegate(Domain.BO.ServiceRequest req)
                    {
                        // Only requests without a parent receive the index. Example: the first
                        // description yields OrderIndex 0 and the second yields 1, while child
                        // requests keep their own values.
                        if(req.ParentRequest == null)
                        {
                            req.OrderIndex = idx;
                        }
                    };
                index++;
                // Guid.Empty is passed as the first argument, and the delegate array lets
                // ProcessService apply the ordering to the request it creates.
                PosController.ProcessService(Guid.Empty, serv, org, accessor, service.Value, new[] {additionalAction});
            }
        }

        /// <summary>
        /// Looks up each number as an external id in the accessor repository and runs every
        /// described operation on it. The whole group shares one RunSafeTransacted call.
        /// </summary>
        public void ExecuteForGroup(IList<string> accessors, IList<GroupServiceExecutionDescription> services)
        {
            // A null or empty accessor list is rejected with a localized fault before any work
            // starts.
            if(accessors == null || accessors.Count == 0)
            {
                throw CreateFaultException("Accessors should not be empty", "Список карт не должен быть пустым.");
            }
            RunSafeTransacted(() =>
                              {
                                  IAccessorRepository repo = Repositories.Accessor;
                                  foreach(var number in accessors)
                                  {
                                      var accessor = repo.GetUniqueByExternalId<Domain.BO.Accessor>(number);
                                      ExecuteOperationsForAccessor(services, accessor);
                                  }
                              }, "Ошибка проведения групповой операции");
        }

        #region Клиенты

        public void AddClient(Client clientDTO)
        {
            AddBOFromDTO<Domain.BO.Client, Client>(clientDTO);
        }

        public void AddClients(ICollection<Client> clientDTOs)
        {
            AddBOsFromDTOs<Domain.BO.Client, Client>(clientDTOs);
        }

        public void RemoveClient(Guid id)
        {
            RemoveBO<Domain.BO.Client>(id, "Невозможно удалить клиента.");
        }

        public void UpdateClient(Client clientDTO)
        {
            UpdateBOFromDTO<Domain.BO.Client, Client>(clientDTO);
        }

        public IList<Client> GetAllClientsLight()
        {
            return GetAllBOAsDTOLight<Client, Domain.BO.Client>();
        }

        public Client GetClient(Guid id)
        {
            return GetDTOById<Client, Domain.BO.Client>(id);
        }

        #endregion Клиенты

        #region Сервисы

        public void AddService(Service serviceDTO)
        {
            AddBOFromDTO<Domain.BO.Service, Service>(serviceDTO);
        }

        /// <summary>
        /// Loads the service before removal so system services can be refused with a localized
        /// fault. A null or empty name leaves the name part of that message blank.
        /// </summary>
        public void RemoveService(Guid id)
        {
            var service = EntitiesManager.GetById<Domain.BO.Service>(id);
            if(service.IsSystem)
            {
                throw CreateFaultException("Cannot remove system service",
                                           string.Format("Невозможно удалить системную операцию {0}",
                                                         String.IsNullOrEmpty(service.Name) ? "" : service.Name));
            }

            Log.DebugFormat("Request to remove service {0}.", id);

            RemoveBO<Domain.BO.Service>(id, "Невозможно удалить операцию.");
        }

        public void UpdateService(Service serviceDTO)
        {
            UpdateBOFromDTO<Domain.BO.Service, Service>(serviceDTO);
        }

        public IList<Service> GetAllServicesLight()
        {
            return GetAllBOAsDTOLight<Service, Domain.BO.Service>();
        }

        public Service GetService(Guid id)
        {
            return GetDTOById<Service, Domain.BO.Service>(id);
        }

        #endregion Сервисы

        #region ТипыСервисов

        public void AddServiceType(ServiceType serviceTypeDTO)
        {
            AddBOFromDTO<Domain.BO.ServiceType, ServiceType>(serviceTypeDTO);
        }

        public void RemoveServiceType(Guid id)
        {
            RemoveBO<Domain.BO.ServiceType>(id, "Невозможно удалить тип операции.");
        }

        public void UpdateServiceType(ServiceType serviceTypeDTO)
        {
            UpdateBOFromDTO<Domain.BO.ServiceType, ServiceType>(serviceTypeDTO);
        }

        public ICollection<ServiceType> GetServiceTypes()
        {
            return GetAllBOAsDTO<ServiceType, Domain.BO.ServiceType>();
        }

        #endregion ТипыСервисов

        #region Типы свойств клиентов

        public void AddCounterType(CounterType counterTypeDTO)
        {
            AddBOFromDTO<Domain.BO.CounterType, CounterType>(counterTypeDTO);
        }

        public void RemoveCounterType(Guid id)
        {
            RemoveBO<Domain.BO.CounterType>(id, "Невозможно удалить тип свойства");
        }

        public void UpdateCounterType(CounterType counterTypeDTO)
        {
            UpdateBOFromDTO<Domain.BO.CounterType, CounterType>(counterTypeDTO);
        }

        #endregion Типы свойств клиентов

        #region ScheduledTasks

        public void AddScheduledTask(ScheduledTask scheduledTask)
        {
            AddBOFromDTO<Domain.BO.ScheduledTask, ScheduledTask>(scheduledTask);
        }

        public void RemoveScheduledTask(Guid id)
        {
            RemoveBO<Domain.BO.ScheduledTask>(id, "Невозможно удалить расписание"); 
        }

        public void UpdateScheduledTask(ScheduledTask scheduledTask)
        {
            UpdateBOFromDTO<Domain.BO.ScheduledTask, ScheduledTask>(scheduledTask);
        }

        public ScheduledTask GetScheduledTaskById(Guid id)
        {
            return GetDTOById<ScheduledTask, Domain.BO.ScheduledTask>(id);
        }

        public IList<ScheduledTask> GetAllScheduledTasksLight()
        {
            return GetAllBOAsDTOLight<ScheduledTask, Domain.BO.ScheduledTask>();
        }

        #endregion ScheduledTasks

        /// <summary>
        /// Loads the entity through the IUpdatable interface by id and calls MarkDeleted(false) on
        /// it within RunSafeTransacted. This works for any entity type that implements that
        /// interface.
        /// </summary>
        public void UnmarkDeleted(Guid id)
        {
            RunSafeTransacted(() =>
            {
                Domain.BO.DB.IUpdatable entity = EntitiesManager.GetById<Domain.BO.DB.IUpdatable>(id);
                entity.MarkDeleted(false);
            },"Невозможно отменить удаление объекта");
        }

        /// <summary>
        /// Marks the entry whose Id equals the local InstanceId as IsSelf and fills its Version
        /// from EntitiesManager.GetVersion(). The loop stops at the first match, and other entries
        /// keep the Version they were assembled with.
        /// </summary>
        public IList<RegisteredServer> GetAllRegisteredServers()
        {
            var servers = GetAllBOAsDTO<RegisteredServer, Domain.BO.RegisteredServer>();
            foreach(RegisteredServer server in servers)
            {
                if(EntitiesManager.InstanceId.Equals(server.Id))
                {
                    server.IsSelf = true;
                    server.Version = Domain.BO.EntitiesManager.GetVersion();
                    break;
                }
            }
            return servers;
        }

        public void RemoveRegisteredServer(Guid id)
        {
            // The local instance cannot be removed from the registry.
            if(id.Equals(EntitiesManager.InstanceId))
            {
                throw CreateFaultException("Cannot remove main server", "Невозможно удалить главный сервер");
            }
            RemoveBO<Domain.BO.RegisteredServer>(id, "Невозможно удалить сервер");
        }

        /// <summary>
        /// Rejects a null, empty or whitespace-only name. The local instance is renamed through
        /// EntitiesManager.UpdateInstanceName, outside RunSafeTransacted. Any other registered
        /// server is loaded, changed and saved inside a RunSafeTransacted call.
        /// </summary>
        public void UpdateInstanceName(Guid id, string newName)
        {
            Log.DebugFormat("Updating server {0} name to {1}.", id, newName);
            if(newName == null || newName.Trim().Length == 0)
            {
                throw CreateFaultException("New server name cannot be empty", "Имя сервера не может быть пустым"); 
            }
            if(EntitiesManager.InstanceId.Equals(id))
            {
                // смена имени сервера
                EntitiesManager.UpdateInstanceName(newName);
            }
            else
            {
                // newName is the format argument for both message templates given after the
                // lambda.
                RunSafeTransacted(() =>
                                  {
                                      var server = EntitiesManager.GetById<Domain.BO.RegisteredServer>(id);

                                      // может возникать ситуация, когда с клиента пытаются установить имя, уже установленное
                                      // на сервере. В этом случае обращение к базе и сохранение нужно опустить - иначе оно породит исключение
                                      if(newName.Equals(server.InstanceName))
                                      {
                                          return;
                                      }

                                      server.InstanceName = newName;

                                      server.SaveOrUpdate();
                                  }, "Ошибка смены имени сервера на {0}", "Cannot change server name to {0}", newName);
            }
        }

        /// <summary>
        /// Reads the single ServerInstance entity and assembles its DTO inside an
        /// OtisHelper.InBatch() scope. That scope is disposed as the return leaves the using block.
        /// </summary>
        public DTO.ServerInstance GetCurrentServerInstance()
        {
            return CallSafe(() =>
                            {
                                var entity = EntitiesManager.GetSingleton<Domain.BO.DB.ServerInstance>();
                                var assembler = AssemblerLocator.GetAssembler<DTO.ServerInstance, Domain.BO.DB.ServerInstance>();
                                using(OtisHelper.InBatch())
                                {
                                    return assembler.AssembleFrom(entity);
                                }
                            }, "Невозможно получить описание сервера");
        }

        /// <summary>
        /// Passes the flag straight to EntitiesManager. The message argument selects the Russian
        /// verb for disable or enable, so the error text names the attempted action.
        /// </summary>
        public void ChangeReplicationActivityFlag(bool disable)
        {
            RunSafe(() => { EntitiesManager.UpdateReplicationDisabledFlag(disable); },
                    "Cannot set replication flag: {0}", "Невозможно {0} репликацию", disable ? "отключить" : "включить");
        }
    }
}
