/*
 * Handles the main server's side of replication with remote server instances. It registers each
 * caller, checks its license status and whether replication is on, accepts uploaded external
 * service requests and events, and returns nomenclature (clients, organizations, accessors,
 * services and related reference data) selected by revision. Public calls register or refresh the
 * caller through RegisterServerIfNecessary, validate, do their work, and then stamp the server's
 * last-activity dates. The partial path splits changed ids into a permanent set and numbered
 * parts, held in two per-instance caches; the client pulls one part per call by sending back the
 * RevisionInfo it last received. Revisions reported to a client are capped one below the minimum
 * unsaved revision from EntitiesUpdateContext. Offline processing of queued requests is handed to
 * Quartz jobs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.BO.Events;
using Brarovo.Card.Domain.BO.Replication;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Licensing;
using Brarovo.Card.Presentation.Assembler;
using Brarovo.Card.Presentation.DTO;
using log4net;
using Brarovo.Card.Presentation.Helpers;
using Brarovo.Card.Presentation.Interface;
using JetBrains.Annotations;
using Quartz;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Presentation.Otis;
using Brarovo.Card.Presentation.Otis.Assembler;
using System.Threading;
using ExternalServiceRequest = Brarovo.Card.Presentation.DTO.ExternalServiceRequest;
using Event = Brarovo.Card.Presentation.DTO.Event;
using Accessor = Brarovo.Card.Domain.BO.Accessor;
using AccessorGroup = Brarovo.Card.Domain.BO.AccessorGroup;
using AccountType = Brarovo.Card.Domain.BO.AccountType;
using Client = Brarovo.Card.Domain.BO.Client;
using CounterType = Brarovo.Card.Domain.BO.CounterType;
using Organization = Brarovo.Card.Domain.BO.Organization;
using ScheduledTask = Brarovo.Card.Domain.BO.ScheduledTask;
using Service = Brarovo.Card.Domain.BO.Service;
using ServiceType = Brarovo.Card.Domain.BO.ServiceType;
using SystemServicesRegister = Brarovo.Card.Domain.BO.SystemServicesRegister;
using RegisteredServer = Brarovo.Card.Domain.BO.RegisteredServer;
using ServerInstanceStatus = Brarovo.Card.Domain.BO.ServerInstanceStatus;

namespace Brarovo.Card.Presentation.Controller
{
    public class MainServerController : BaseCardController, IMainServerService
    {
        /// <summary>
        /// Key under which ForceOfflineProcessing stores the joined request ids in the Quartz job
        /// data map.
        /// </summary>
        public const string ExternalRequestsCode = "EXTERNAL_REQUESTS_CODE";

        private static readonly ILog LOG = LogManager.GetLogger(typeof(MainServerController));

        /// <summary>
        /// Static, so it is shared by all controller instances. It allows at most 10 partial
        /// nomenclature requests at once; a caller that waits longer than five minutes gets an
        /// empty nomenclature instead.
        /// </summary>
        private static readonly SemaphoreSlim FreeReplicationCall = new SemaphoreSlim(10);

        /// <summary>
        /// Builds a new empty Nomenclature on each call, so callers can set Revision and
        /// RevisionInfo without touching a shared object. The revision 0 given here is replaced by
        /// GetEmptyNomenclature, and the services register stays null.
        /// </summary>
        private static readonly Func<Nomenclature> EmptyNomenclature =
            () => GetNomenclature(new List<Client>(),
                                  new List<Organization>(),
                                  new List<AccountType>(),
                                  new List<AccessorGroup>(),
                                  new List<Accessor>(),
                                  new List<Service>(),
                                  new List<ServiceType>(),
                                  new List<ScheduledTask>(),
                                  new List<CounterType>(),
                                  null,
                                  0);

        /// <summary>
        /// Per-instance permanent part. Its Items map each entity id to the revision last sent, so
        /// later calls can resend only permanent entities whose revision has grown.
        /// </summary>
        [NotNull]
        public ReplicationPermanentPartCache ReplicationPermanentPartCache { get; set; }

        /// <summary>
        /// Per-instance numbered parts. Each part holds the client and accessor ids to send in one
        /// call, keyed by revision and part number.
        /// </summary>
        [NotNull]
        public ReplicationPartCache ReplicationPartCache { get; set; }

        protected MainServerController()
        {
        }

        public MainServerController([NotNull] AssemblerLocator assemblerLocator,
                                    [NotNull] EntitiesManager entitiesManager)
            : base(assemblerLocator, entitiesManager)
        {
        }

        /// <summary>
        /// Quartz job triggered when ForceOfflineProcessing is given specific request ids.
        /// </summary>
        protected virtual JobDetail OfflineProcessingByIdsJob { get; set; }

        /// <summary>
        /// Quartz job triggered when ForceOfflineProcessing gets null or no ids.
        /// </summary>
        protected virtual JobDetail FullOfflineProcessingJob { get; set; }
        protected virtual IScheduler Scheduler { get; set; }
        protected virtual ISessionManager ReadOnlySessionManager { get; set; }
        protected virtual LicenseManager LicenseManager { get; set; }
        /// <summary>
        /// Maximum number of ids per replication part, with the permanent entities counted into
        /// part 0. Zero or a negative value means no limit.
        /// </summary>
        protected virtual long ImportDataPartSize { get; set; }

        /// <summary>
        /// Выгрузка внешних запросов.
        /// </summary>
        /// <param name="serviceRequests">внешние запросы</param>
        /// <param name="registrationInfo">идентификация сервера</param>
        public bool UploadServiceRequests([NotNull] List<ExternalServiceRequest> serviceRequests, [NotNull] RegistrationInfo registrationInfo)
        {
            if (serviceRequests == null)
            {
                throw new ArgumentNullException("serviceRequests");
            }

            if (registrationInfo == null)
            {
                throw new ArgumentNullException("registrationInfo");
            }

            // Registers or refreshes the caller and passes it to ValidateRegistration before
            // anything is saved. The replication switch is checked only after that.
            RegisterAndValidateServer(registrationInfo);
            ValidateReplicationEnabled();
            // Each incoming request is reset to Queued and gets no ServiceRequestId, so it is
            // handled here regardless of the state it had on the sending server.
            Action<Domain.BO.ExternalServiceRequest> additionalAction = request =>
            {
                request.Status = Domain.BO.ExternalServiceRequestStatus.Queued;
                request.ServiceRequestId = null;
            };
            // SaveEntities skips ids that are already stored, so sending the same batch again adds
            // nothing that exists.
            SaveEntities(serviceRequests, additionalAction);
            // Besides WhenLastConnected, only the requests-export date is stamped.
            UpdateRegisteredServerDates(registrationInfo, false, true, false);
            return true;
        }

        /// <summary>
        /// Выгрузка событий.
        /// </summary>
        public bool UploadEvents(IList<Event> events, RegistrationInfo registrationInfo)
        {
            // Unlike UploadServiceRequests, this method makes no null checks, and events are saved
            // unchanged because no additional action is given.
            RegisterAndValidateServer(registrationInfo);
            ValidateReplicationEnabled();
            SaveEntities<Domain.BO.Events.Event, Event>(events, null);
            // Besides WhenLastConnected, only the events-export date is stamped.
            UpdateRegisteredServerDates(registrationInfo, false, false, true);
            return true;
        }

        /// <summary>
        /// Обновляет номенклатуру.
        /// </summary>
        /// <param name="minRevision">минимальная ревизия</param>
        /// <returns>объект со списками DTO</returns>
        public Nomenclature GetNomenclature(long minRevision, RegistrationInfo registrationInfo)
        {
            // The requested minRevision is saved as the server's ImportedRevision before the
            // registration is validated.
            ValidateRegistration(RegisterServerIfNecessary(registrationInfo, minRevision));
            ValidateReplicationEnabled();
            // Full path: every entity selected by minRevision comes back in one response, with no
            // part splitting.
            Nomenclature result = GetNomenclature(minRevision);
            UpdateRegisteredServerDates(registrationInfo, true, false, false);
            return result;
        }

        /// <summary>
        /// Обновляет номенклатуру
        /// </summary>
        /// <param name="revisionInfo">части номенклатуры</param>
        /// <param name="registrationInfo">информация о регистрации</param>
        /// <returns>данные части номенклатуры</returns>
        public Nomenclature GetNomenclature(RevisionInfo revisionInfo, RegistrationInfo registrationInfo)
        {
            // Waits up to five minutes for a free slot. On timeout it returns an empty
            // nomenclature carrying the caller's own RevisionInfo, so the client's position does
            // not advance.
            if (!FreeReplicationCall.Wait(TimeSpan.FromMinutes(5)))
            {
                return GetEmptyNomenclature(revisionInfo);
            }

            Stopwatch stopWatch = Stopwatch.StartNew();
            var result = false;
            Nomenclature nomenclature = null;

            try
            {
                // Saves revisionInfo.Revision as the server's ImportedRevision.
                ValidateRegistration(RegisterServerIfNecessary(registrationInfo, revisionInfo.Revision));
                ValidateReplicationEnabled();
                // The caller's InstanceId is the key for its cached parts.
                nomenclature = GetNomenclaturePartial(revisionInfo, registrationInfo.InstanceId);
                UpdateRegisteredServerDates(registrationInfo, true, false, false);
                stopWatch.Stop();
                // Set only after every step has succeeded. Any exception leaves it false and
                // propagates after the finally block.
                result = true;
            }
            finally
            {
                // Released in finally, so a failing call still frees its slot. This is reached
                // only after a successful Wait, because the timeout path has already returned.
                FreeReplicationCall.Release();
                // Success is logged only when GetSize reports more than 1.
                if (result && nomenclature != null && nomenclature.GetSize() > 1)
                {
                    LOG.DebugFormat("Nomenclature for [{0}] with revision [{1}] loaded at {2} ms.", registrationInfo.ToLogString(), revisionInfo, stopWatch.ElapsedMilliseconds);
                    LOG.DebugFormat("Send:{0}", nomenclature.ToLogString());
                }

                // The failure is only logged here, with the elapsed time; the exception itself is
                // not caught.
                if (!result)
                {
                    LOG.ErrorFormat("Can not load nomenclature for [{0}] with revision [{1}].Elapsed: {2}ms", registrationInfo.ToLogString(), revisionInfo, stopWatch.ElapsedMilliseconds);
                }
            }

            return nomenclature;
        }

        /// <summary>
        /// Получает самую последнюю информацию о станции
        /// </summary>
        public RegistrationInfo GetUpdatedRegistrationInfo(RegistrationInfo registrationInfo)
        {
            // Here the replication switch is checked before registration. GetPosRegistrationInfo
            // then registers an unknown server as a side effect.
            ValidateReplicationEnabled();
            var result = GetPosRegistrationInfo(registrationInfo);
            // All three flags are false, so only WhenLastConnected changes.
            UpdateRegisteredServerDates(registrationInfo, false, false, false);
            return result;
        }

        public void ForceOfflineProcessing(ICollection<Guid> ids)
        {
            // Null or empty ids trigger the full offline processing job. Otherwise only the listed
            // ids are processed. Both cases are started at once through
            // TriggerJobWithVolatileTrigger.
            if (ids == null || ids.Count == 0)
            {
                Scheduler.TriggerJobWithVolatileTrigger(FullOfflineProcessingJob.Name, FullOfflineProcessingJob.Group);
                return;
            }

            // The ids travel as a single string built by Util.IdsToString under
            // ExternalRequestsCode.
            var dataMap = new JobDataMap
                          {
                              { ExternalRequestsCode, Util.IdsToString(ids) }
                          };
            Scheduler.TriggerJobWithVolatileTrigger(OfflineProcessingByIdsJob.Name, OfflineProcessingByIdsJob.Group, dataMap);
        }

        /// <summary>
        /// Converts DTOs to entities and adds them in one transaction, skipping DTOs whose id is
        /// already stored. additionalAction may be null.
        /// </summary>
        protected virtual void SaveEntities<T, TDto>(IList<TDto> dtos, Action<T> additionalAction) where T : class, IEntity where TDto : DTO.Entity
        {
            // An empty list returns before the assembler lookup and before any transaction opens.
            if (dtos.Count == 0)
            {
                return;
            }

            IAssembler<T, TDto> assembler = AssemblerLocator.GetAssembler<T, TDto>();
            ValidateAssemblerNotNull(assembler);
            RunSafeTransacted(() =>
                              {
                                  using (OtisHelper.InBatch())
                                  {
                                      // Existing ids are fetched once for the whole batch in a
                                      // single GetExistingIds call, not looked up per DTO.
                                      ICollection<Guid> existingIds = EntitiesManager.GetExistingIds<T>(GetIds(dtos));
                                      foreach (TDto dto in dtos)
                                      {
                                          if (existingIds.Contains(dto.Id))
                                          {
                                              LOG.Debug(string.Format("Request with Id {0} was already saved.", dto.Id));
                                              continue;
                                          }

                                          // additionalAction runs after assembly and before
                                          // AddEntity, so its changes are part of what gets
                                          // stored.
                                          T entity = assembler.AssembleFrom(dto);

                                          if (additionalAction != null)
                                          {
                                              additionalAction(entity);
                                          }

                                          LOG.DebugFormat("Adding {0}: {1}", typeof(T), entity);

                                          EntitiesManager.AddEntity(entity);
                                          LOG.DebugFormat("{0} added with id: {1}", typeof(T), entity.Id);
                                      }
                                  }
                              },
                              "Невозможно добавить экспортируемые объекты.");
        }

        /// <summary>
        /// Builds a full nomenclature from the entities GetByRevision returns for minRevision. All
        /// of them are read in one transaction of the read-only session manager.
        /// </summary>
        protected Nomenclature GetNomenclature(long minRevision)
        {
            IList<Client> clients = null;
            IList<Organization> organizations = null;
            IList<AccountType> accountTypes = null;
            IList<AccessorGroup> accessorGroups = null;
            IList<Accessor> accessors = null;
            IList<Service> services = null;
            IList<ServiceType> serviceTypes = null;
            IList<CounterType> counterTypes = null;
            IList<ScheduledTask> scheduledTasks = null;
            SystemServicesRegister servicesRegister = null;
            long minUnsavedRevision = 0;

            // The lambda writes into the outer locals, so the loaded lists are still available
            // after the transaction ends.
            Action action = () =>
            {
                var context = EntitiesUpdateContext.Instance;
                // Read inside the same transaction, before the entity queries. It is later used to
                // cap the revision reported to the client.
                minUnsavedRevision = context.GetMinUnsavedRevision();

                clients = GetRevisionedEntities<Client>(minRevision);
                organizations = GetRevisionedEntities<Organization>(minRevision);
                accountTypes = GetRevisionedEntities<AccountType>(minRevision);
                accessorGroups = GetRevisionedEntities<AccessorGroup>(minRevision);
                accessors = GetRevisionedEntities<Accessor>(minRevision);
                services = GetRevisionedEntities<Service>(minRevision);
                serviceTypes = GetRevisionedEntities<ServiceType>(minRevision);
                counterTypes = GetRevisionedEntities<CounterType>(minRevision);
                scheduledTasks = GetRevisionedEntities<ScheduledTask>(minRevision);

                var systemServicesRegisterList = GetRevisionedEntities<SystemServicesRegister>(minRevision);
                // Only the first SystemServicesRegister returned is used.
                if (systemServicesRegisterList.Count > 0)
                {
                    servicesRegister = systemServicesRegisterList[0];
                }
            };

            RunSafe(() => ReadOnlySessionManager.RunTransacted(action), "Невозможно получить номенклатуру");

            // Example: if the loaded entities reach revision 60 and the minimum unsaved revision
            // is 50, the result is 49. If they reach only 30, it stays 30. With nothing loaded it
            // is -1.
            long maxRevision = GetEntitiesRevision(
                minUnsavedRevision,
                services,
                serviceTypes,
                servicesRegister,
                counterTypes,
                clients,
                accessors,
                organizations,
                accessorGroups,
                accountTypes,
                scheduledTasks);

            Nomenclature nomenclature;
            using (OtisHelper.InBatch())
            {
                // Switches the shared AssemblyContext to full assembly before the DTOs are built.
                AssemblyContext.Instance.AssemblyType = AssemblyType.FullAssembly;
                nomenclature = GetNomenclature(clients,
                    organizations,
                    accountTypes,
                    accessorGroups,
                    accessors,
                    services,
                    serviceTypes,
                    scheduledTasks,
                    counterTypes,
                    servicesRegister,
                    maxRevision);
            }
            return nomenclature;
        }

        /// <summary>
        /// Takes the highest Revision over all given entities, starting from -1, and caps it at
        /// minUnsavedRevision - 1.
        /// </summary>
        private long GetEntitiesRevision(long minUnsavedRevision,
                                         IEnumerable<Service> services,
                                         IEnumerable<ServiceType> serviceTypes,
                                         SystemServicesRegister servicesRegister,
                                         IEnumerable<CounterType> counterTypes,
                                         IEnumerable<Client> clients,
                                         IEnumerable<Accessor> accessors,
                                         IEnumerable<Organization> organizations,
                                         IEnumerable<AccessorGroup> accessorGroups,
                                         IEnumerable<AccountType> accountTypes,
                                         IEnumerable<ScheduledTask> scheduledTasks)
        {
            long maxRevision = GetMaxRevision(-1,
                                              clients,
                                              organizations,
                                              accountTypes,
                                              accessorGroups,
                                              accessors,
                                              services,
                                              serviceTypes,
                                              counterTypes,
                                              scheduledTasks);

            // The single register is wrapped in an array so GetMaxRevision can include its
            // revision.
            if (servicesRegister != null)
            {
                maxRevision = GetMaxRevision(maxRevision, new[] { servicesRegister });
            }
            // Example with minUnsavedRevision 50: a maximum of 49 or more gives 49, and a maximum
            // of 48 gives 48.
            return maxRevision >= minUnsavedRevision - 1
                    ? minUnsavedRevision - 1
                    : maxRevision;
        }

        /// <summary>
        /// Same cap for plain revision numbers. It takes the largest value across all lists, or 0
        /// when every list is empty, and limits it to revision - 1. Example with revision 50:
        /// values 10 and 70 give 49, only 10 gives 10, and no values give 0.
        /// </summary>
        private static long GetEntitiesRevision(long revision, params IEnumerable<long>[] revisionsLists)
        {
            var revisions = revisionsLists.SelectMany(list => list);
            var maxRevision = revisions.Any() ? revisions.Max() : 0;
            return maxRevision >= revision - 1
                ? revision - 1
                : maxRevision;
        }

        /// <summary>
        /// Returns the larger of revision and the highest entity Revision. With no entities,
        /// revision is returned unchanged, so the -1 seed passes through.
        /// </summary>
        private static long GetMaxRevision(long revision, params IEnumerable<IRevisionEntity>[] entities)
        {
            var revisions = entities.SelectMany(list => list);
            if (!revisions.Any())
            {
                return revision;
            }
            return Math.Max(revisions.Max(e => e.Revision), revision);
        }

        /// <summary>
        /// Serves one step of the partial protocol. Old parts are dropped, then the next cached
        /// part is tried, and only if there is none are the parts rebuilt from current data.
        /// </summary>
        private Nomenclature GetNomenclaturePartial(RevisionInfo revisionInfo, Guid instanceId)
        {
            // Removes this instance's cached parts whose revision is below the one the caller
            // sends.
            CleanOldNomenclatureParts(revisionInfo, instanceId);

            IList<Guid> entitiesInPart;
            RevisionInfo revision = GetNomenclaturePart(revisionInfo, instanceId, out entitiesInPart);

            // A null list means there was no cached next part. This differs from an empty list,
            // which comes from a part with no items.
            if (entitiesInPart == null)
            {
                revision = CreateNomenclatureParts(revisionInfo, instanceId, out entitiesInPart);
            }

            // entitiesInPart can still be null after rebuilding; that gives an empty nomenclature
            // at the returned revision.
            return GetNomenclature(revision, entitiesInPart);
        }

        private void CleanOldNomenclatureParts(RevisionInfo revisionInfo, Guid instanceId)
        {
            ReplicationPermanentPartCache.DeleteLessThanRevision(instanceId, revisionInfo.Revision);
            ReplicationPartCache.DeleteLessThanRevision(instanceId, revisionInfo.Revision);
        }

        [NotNull]
        private RevisionInfo GetNomenclaturePart([NotNull] RevisionInfo revisionInfo, Guid instanceId, out IList<Guid> entities)
        {
            List<Guid> result = null;
            // The caller sends the part it last received, so the part to serve is DataPartNumber +
            // 1 at the same revision. Example: a caller at revision 40, part 0 looks up revision
            // 40, part 1.
            var revision = new RevisionInfo { Revision = revisionInfo.Revision, DataPartNumber = revisionInfo.DataPartNumber + 1 };
            var part = ReplicationPartCache.GetPartByRevisionAndPart(instanceId, revision.Revision, revision.DataPartNumber);
            if (part != null)
            {
                result = new List<Guid>();
                // Changed permanent entities are gathered in the same transaction and placed ahead
                // of the part's own ids.
                EntitiesManager.RunTransacted(() =>
                                              {
                                                  AddPermanentNomenclaturePart(instanceId, revision, result);
                                                  result.AddRange(part.Items);
                                              });
            }

            entities = result;
            // With no cached part, the caller's RevisionInfo comes back unchanged and entities
            // stays null, which makes GetNomenclaturePartial rebuild the parts.
            return part == null ? revisionInfo : revision;
        }

        /// <summary>
        /// Re-reads the permanent entities for this revision. It adds to result only ids that are
        /// new to the cached permanent part or have a higher revision than recorded, and updates
        /// the record for them.
        /// </summary>
        private void AddPermanentNomenclaturePart(Guid instanceId, RevisionInfo revision, ICollection<Guid> result)
        {
            var permanentPart = ReplicationPermanentPartCache.GetPartByRevision(instanceId, revision.Revision);
            if (permanentPart == null)
            {
                // A cached numbered part without a matching permanent part raises
                // DataAccessException, which aborts the surrounding transaction call.
                throw new DataAccessException("Permanent part of replication not founded.");
            }

            var permanentEntities = GetPermanentEntities(revision);
            foreach (var permanentEntity in permanentEntities)
            {
                long existedRevision;
                // Example: an id recorded at 5 and now at 7 is sent again and recorded as 7. An id
                // still at 5 is skipped.
                if (!permanentPart.Items.TryGetValue(permanentEntity.Key, out existedRevision) || existedRevision < permanentEntity.Value)
                {
                    permanentPart.Items[permanentEntity.Key] = permanentEntity.Value;
                    result.Add(permanentEntity.Key);
                }
            }
            // result is empty on entry, so this is true only when some permanent entity was added.
            // The updated part is then stored back.
            if (result.Any())
            {
                ReplicationPermanentPartCache.AddPart(instanceId, permanentPart);
            }
        }

        /// <summary>
        /// Rebuilds every part for the instance from current data. It returns the RevisionInfo of
        /// the first reply together with that reply's ids.
        /// </summary>
        [NotNull]
        private RevisionInfo CreateNomenclatureParts([NotNull] RevisionInfo revisionInfo, Guid instanceId, out IList<Guid> entityIds)
        {
            ReplicationPart part = null;
            var entityIdsInAllParts = new HashSet<Guid>();
            // Both caches for this instance are cleared before anything else, even when nothing
            // new is found afterwards.
            ReplicationPartCache.DeleteAll(instanceId);
            ReplicationPermanentPartCache.DeleteAll(instanceId);

            var context = EntitiesUpdateContext.Instance;
            long revision = context.GetMinUnsavedRevision();
            // If the minimum unsaved revision equals the caller's revision, nothing is built. The
            // null id list then yields an empty reply at the caller's revision.
            if (revision == revisionInfo.Revision)
            {
                entityIds = null;
                return revisionInfo;
            }

            EntitiesManager.RunTransacted(() =>
            {
                var permanentEntities = GetPermanentEntities(revisionInfo);
                var partableEntities = GetPartableEntities(revisionInfo);

                // With neither permanent nor partable entities, the method ends with no parts, an
                // empty id set and the caller's RevisionInfo.
                if (permanentEntities.Count <= 0 && partableEntities.Count <= 0)
                {
                    return;
                }

                // Read again inside the transaction. The new revision is the highest entity
                // revision capped below it. Example: with a minimum unsaved revision of 80 and
                // entity revisions up to 95, the revision is 79.
                var dataRevision = context.GetMinUnsavedRevision();
                revision = GetEntitiesRevision(dataRevision, 
                                               permanentEntities.Values,
                                               partableEntities.Values);

                // Permanent ids always go out with the first reply.
                foreach (var key in permanentEntities.Keys.Where(key => !entityIdsInAllParts.Contains(key)))
                {
                    entityIdsInAllParts.Add(key);
                }

                // The permanent part records each id with its revision, which
                // AddPermanentNomenclaturePart compares against on later calls.
                var permanentPart = new ReplicationPermanentPart(instanceId, revision) { Items = permanentEntities };
                ReplicationPermanentPartCache.AddPart(instanceId, permanentPart);

                if (partableEntities.Count > 0)
                {
                    part = new ReplicationPart(instanceId, revision, 0, new List<Guid>());
                    var parts = new List<ReplicationPart> { part };
                    var lastPart = part;

                    long size = ImportDataPartSize;
                    // A non-positive ImportDataPartSize becomes long.MaxValue. partSize/size then
                    // stays 0, and every partable id lands in part 0.
                    size = size <= 0 ? long.MaxValue : size;
                    // partSize starts at the number of permanent ids, capped at size, so permanent
                    // entities take up room in part 0.
                    long partSize = permanentEntities.Count < size ? permanentEntities.Count : size;
                    long partIndex = part.Part;
                    foreach (var partableEntityId in partableEntities.Keys)
                    {
                        // Example with size 100, 30 permanent and 250 partable ids: part 0 gets 70
                        // ids, part 1 gets 100 and part 2 gets 80. With 150 permanent ids,
                        // partSize starts at 100, so the first partable id already goes to part 1
                        // and part 0 holds no partable ids.
                        var currentIndex = partSize / size;
                        if (currentIndex > partIndex)
                        {
                            partIndex = currentIndex;
                            lastPart = new ReplicationPart
                            {
                                InstanceId = instanceId,
                                Revision = revision,
                                Part = partIndex
                            };
                            parts.Add(lastPart);
                        }
                        lastPart.Items.Add(partableEntityId);
                        partSize++;
                    }

                    // Only part 0's ids join the list returned now. Later parts are served from
                    // the cache on later calls.
                    var partZero = parts.SingleOrDefault(item => item.Part == 0);
                    if (partZero != null)
                    {
                        var ids = partZero.Items;
                        foreach (var id in ids.Where(id => !entityIdsInAllParts.Contains(id)))
                        {
                            entityIdsInAllParts.Add(id);
                        }
                    }

                    // Every part, part 0 included, is cached so that later calls can find parts 1,
                    // 2 and so on by number.
                    foreach (var currentPart in parts)
                    {
                        ReplicationPartCache.AddPart(instanceId, currentPart);
                    }
                }
            });

            // An empty set becomes null, which downstream produces an empty nomenclature.
            entityIds = entityIdsInAllParts.Any() ? entityIdsInAllParts.ToArray() : null;
            // With parts, returns the part's revision and part number 0. With only permanent
            // entities, returns a RevisionInfo carrying just the computed revision. With nothing,
            // returns the caller's own RevisionInfo.
            return part == null
                       ? (entityIds == null ? revisionInfo : new RevisionInfo { Revision = revision })
                       : new RevisionInfo { Revision = part.Revision, DataPartNumber = part.Part };
        }

        /// <summary>
        /// Clients and accessors are the kinds split across numbered parts. The dictionary maps
        /// each id to its revision.
        /// </summary>
        private Dictionary<Guid, long> GetPartableEntities(RevisionInfo revisionInfo)
        {
            var entities = new Dictionary<Guid, long>();
            entities.AddRange(Repositories.Client.GetIdsByRevision<Client>(revisionInfo.Revision));
            entities.AddRange(Repositories.Accessor.GetIdsByRevision<Accessor>(revisionInfo.Revision));
            return entities;
        }

        /// <summary>
        /// The other nomenclature kinds form the permanent set sent with the first reply.
        /// ServiceType and SystemServicesRegister ids are read through EntitiesManager rather than
        /// a repository.
        /// </summary>
        private Dictionary<Guid, long> GetPermanentEntities(RevisionInfo revisionInfo)
        {
            var entities = new Dictionary<Guid, long>();
            entities.AddRange(Repositories.Organization.GetIdsByRevision<Organization>(revisionInfo.Revision));
            entities.AddRange(Repositories.AccountType.GetIdsByRevision<AccountType>(revisionInfo.Revision));
            entities.AddRange(Repositories.AccessorGroup.GetIdsByRevision<AccessorGroup>(revisionInfo.Revision));
            entities.AddRange(Repositories.Service.GetIdsByRevision<Service>(revisionInfo.Revision));
            entities.AddRange(EntitiesManager.GetIdsByRevision<ServiceType>(revisionInfo.Revision));
            entities.AddRange(Repositories.CounterType.GetIdsByRevision<CounterType>(revisionInfo.Revision));
            entities.AddRange(Repositories.ScheduledTask.GetIdsByRevision<ScheduledTask>(revisionInfo.Revision));
            var servicesRegisters = EntitiesManager.GetIdsByRevision<SystemServicesRegister>(revisionInfo.Revision);
            // Only the first SystemServicesRegister entry is kept.
            if (servicesRegisters != null && servicesRegisters.Any())
            {
                entities.Add(servicesRegisters.First().Key, servicesRegisters.First().Value);
            }

            return entities;
        }

        /// <summary>
        /// An empty reply that still reports the given revision and RevisionInfo.
        /// </summary>
        private Nomenclature GetEmptyNomenclature(RevisionInfo revisionInfo)
        {
            var nomenclature = EmptyNomenclature();
            nomenclature.Revision = revisionInfo.Revision;
            nomenclature.RevisionInfo = revisionInfo;

            return nomenclature;
        }


        /// <summary>
        /// Loads the given ids and sorts them by type into the lists the nomenclature needs. A null
        /// id collection gives an empty nomenclature.
        /// </summary>
        private Nomenclature GetNomenclature(RevisionInfo revisionInfo, ICollection<Guid> entityIds)
        {
            if (entityIds == null)
            {
                return GetEmptyNomenclature(revisionInfo);
            }

            HashSet<IEntity> entities = null;
            // One read-only transaction loads every id with a single GetAllByIds call.
            RunSafe(() => ReadOnlySessionManager.RunTransacted(
                () => entities = EntitiesManager.GetAllByIds<IEntity>(entityIds)),
                "Невозможно получить номенклатуру");

            var clients = new List<Client>();
            var organizations = new List<Organization>();
            var accountTypes = new List<AccountType>();
            var accessorGroups = new List<AccessorGroup>();
            var accessors = new List<Accessor>();
            var services = new List<Service>();
            var serviceTypes = new List<ServiceType>();
            var counterTypes = new List<CounterType>();
            var scheduledTasks = new List<ScheduledTask>();
            SystemServicesRegister servicesRegister = null;

            // Each entity goes to the first type in this chain that it matches, and entities of
            // any other type are dropped. If several SystemServicesRegister entities are loaded,
            // the last one seen is kept.
            if (entities != null)
            {
                foreach (var entity in entities)
                {
                    var client = entity as Client;
                    if (client != null)
                    {
                        clients.Add(client);
                    }
                    else
                    {
                        var organization = entity as Organization;
                        if (organization != null)
                        {
                            organizations.Add(organization);
                        }
                        else
                        {
                            var accountType = entity as AccountType;
                            if (accountType != null)
                            {
                                accountTypes.Add(accountType);
                            }
                            else
                            {
                                var accessorGroup = entity as AccessorGroup;
                                if (accessorGroup != null)
                                {
                                    accessorGroups.Add(accessorGroup);
                                }
                                else
                                {
                                    var accessor = entity as Accessor;
                                    if (accessor != null)
                                    {
                                        accessors.Add(accessor);
                                    }
                                    else
                                    {
                                        var service = entity as Service;
                                        if (service != null)
                                        {
                                            services.Add(service);
                                        }
                                        else
                                        {
                                            var type = entity as ServiceType;
                                            if (type != null)
                                            {
                                                serviceTypes.Add(type);
                                            }
                                            else
                                            {
                                                var counterType = entity as CounterType;
                                                if (counterType != null)
                                                {
                                                    counterTypes.Add(counterType);
                                                }
                                                else
                                                {
                                                    var scheduledTask = entity as ScheduledTask;
                                                    if (scheduledTask != null)
                                                    {
                                                        scheduledTasks.Add(scheduledTask);
                                                    }
                                                    else
                                                    {
                                                        var sys = entity as SystemServicesRegister;
                                                        if (sys != null)
                                                        {
                                                            servicesRegister = sys;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var nomenclature = GetNomenclature(clients,
                                               organizations,
                                               accountTypes,
                                               accessorGroups,
                                               accessors,
                                               services,
                                               serviceTypes,
                                               scheduledTasks,
                                               counterTypes,
                                               servicesRegister,
                                               revisionInfo.Revision);
            // The full RevisionInfo, including the part number, is returned with the data so the
            // client can send it back to request the next part.
            nomenclature.RevisionInfo = revisionInfo;
            return nomenclature;
        }

        /// <summary>
        /// Turns the domain lists into DTO lists inside one Otis batch. Parameters marked CanBeNull
        /// may be null.
        /// </summary>
        [NotNull]
        private static Nomenclature GetNomenclature([CanBeNull] ICollection<Client> clients,
                                                    [CanBeNull] ICollection<Organization> organizations,
                                                    [CanBeNull] ICollection<AccountType> accountTypes,
                                                    [CanBeNull] ICollection<AccessorGroup> accessorGroups,
                                                    [CanBeNull] IEnumerable<Accessor> accessors,
                                                    [CanBeNull] ICollection<Service> services,
                                                    [CanBeNull] ICollection<ServiceType> serviceTypes,
                                                    [CanBeNull] ICollection<ScheduledTask> scheduledTasks,
                                                    [CanBeNull] IList<CounterType> counterTypes,
                                                    [CanBeNull] SystemServicesRegister servicesRegister,
                                                    long revision)
        {
            using (OtisHelper.InBatch())
            {
                List<DTO.CounterType> bscCounterTypes = OtisHelper.AssembleFrom<DTO.CounterType, Domain.BO.CounterType>(counterTypes);
                List<DTO.Client> bscClients = OtisHelper.AssembleFrom<DTO.Client, Domain.BO.Client>(clients);
                List<DTO.Organization> bscOrganizations = OtisHelper.AssembleFrom<DTO.Organization, Domain.BO.Organization>(organizations);
                List<DTO.AccountType> bscAccountTypes = OtisHelper.AssembleFrom<DTO.AccountType, Domain.BO.AccountType>(accountTypes);
                List<DTO.AccessorGroup> bscAccessorGroups = OtisHelper.AssembleFrom<DTO.AccessorGroup, Domain.BO.AccessorGroup>(accessorGroups);

                // Accessors are split by type: CardAccessor instances go to Cards and every other
                // accessor goes to OtherAccessors.
                var bscCardAccessors = new List<DTO.CardAccessor>();
                var bscOtherAccessors = new List<DTO.Accessor>();
                if (accessors != null)
                {
                    foreach (var accessor in accessors)
                    {
                        var card = accessor as Domain.BO.CardAccessor;
                        if (card != null)
                        {
                            bscCardAccessors.Add(OtisHelper.AssembleFrom<DTO.CardAccessor, Domain.BO.CardAccessor>(card));
                        }
                        else
                        {
                            bscOtherAccessors.Add(OtisHelper.AssembleFrom<DTO.Accessor, Domain.BO.Accessor>(accessor));
                        }
                    }
                }

                List<DTO.Service> bscServices = OtisHelper.AssembleFrom<DTO.Service, Domain.BO.Service>(services);
                List<DTO.ServiceType> bscServiceTypes = OtisHelper.AssembleFrom<DTO.ServiceType, Domain.BO.ServiceType>(serviceTypes);
                List<DTO.ScheduledTask> bscScheduledTasks = OtisHelper.AssembleFrom<DTO.ScheduledTask, Domain.BO.ScheduledTask>(scheduledTasks);
                DTO.SystemServicesRegister bscServicesRegister = null;
                // The register DTO carries only its id and three system services. It stays null
                // when no register is given.
                if (servicesRegister != null)
                {
                    bscServicesRegister = new DTO.SystemServicesRegister
                    {
                        SystemActivationService = OtisHelper.AssembleFrom<DTO.Service, Domain.BO.Service>(servicesRegister.SystemActivationService),
                        SystemDeactivationService = OtisHelper.AssembleFrom<DTO.Service, Domain.BO.Service>(servicesRegister.SystemDeactivationService),
                        SystemBlockService = OtisHelper.AssembleFrom<DTO.Service, Domain.BO.Service>(servicesRegister.SystemBlockService),
                        Id = servicesRegister.Id
                    };
                }

                var result = new Nomenclature
                {
                    AccessorGroups = bscAccessorGroups,
                    AccountTypes = bscAccountTypes,
                    Cards = bscCardAccessors,
                    OtherAccessors = bscOtherAccessors,
                    Clients = bscClients,
                    Organizations = bscOrganizations,
                    Services = bscServices,
                    ScheduledTasks = bscScheduledTasks,
                    SystemServicesRegister = bscServicesRegister,
                    Revision = revision,
                    ServiceTypes = bscServiceTypes,
                    CounterTypes = bscCounterTypes
                };
                return result;
            }
        }

        /// <summary>
        /// Never returns null, because a null result from GetByRevision becomes an empty list.
        /// </summary>
        [NotNull]
        protected virtual IList<T> GetRevisionedEntities<T>(long minRevision) where T : class, IRevisionEntity
        {
            return EntitiesManager.GetByRevision<T>(minRevision) ?? new List<T>();
        }

        /// <summary>
        /// Registers the caller, then returns its stored id, name, ban flag and ban reason. Returns
        /// null when RegisterServerIfNecessary returns null, as it does for an empty InstanceId.
        /// </summary>
        [CanBeNull]
        protected virtual RegistrationInfo GetPosRegistrationInfo(RegistrationInfo registrationInfo)
        {
            RegisteredServer server = RegisterServerIfNecessary(registrationInfo);
            if (server == null)
            {
                return null;
            }

            var result = new RegistrationInfo
            {
                InstanceId = server.Id,
                InstanceName = server.InstanceName,
                IsBanned = server.Status == ServerInstanceStatus.Banned,
                BanReason = server.BanReason
            };
            return result;
        }

        [CanBeNull]
        protected virtual RegisteredServer RegisterServerIfNecessary(RegistrationInfo registrationInfo)
        {
            return RegisterServerIfNecessary(registrationInfo, null);
        }

        [CanBeNull]
        protected virtual RegisteredServer RegisterAndValidateServer(RegistrationInfo registrationInfo)
        {
            RegisteredServer server = RegisterServerIfNecessary(registrationInfo, null);
            ValidateRegistration(server);

            return server;
        }

        /// <summary>
        /// Inside a transaction, finds or creates the RegisteredServer for the caller's InstanceId.
        /// It then sets the version, sets the imported revision when one is given, and saves the
        /// server.
        /// </summary>
        protected virtual RegisteredServer RegisterServerIfNecessary(RegistrationInfo registrationInfo, long? revision)
        {
            RegisteredServer result = null;
            RunSafeTransacted(() =>
            {
                Guid id = registrationInfo.InstanceId;
                // An empty InstanceId logs a warning and returns null, with nothing saved.
                if (Guid.Empty.Equals(id))
                {
                    LOG.WarnFormat("Server id is empty {0}", registrationInfo.InstanceName);
                    return;
                }

                if (Repositories.RegisteredServer.Exists(typeof(RegisteredServer), id))
                {
                    result = GetUpdatedRegisteredServer(id);
                }
                else
                {
                    // A new server's status comes from the license check, so it can be created
                    // already banned.
                    result = new RegisteredServer(id, registrationInfo.InstanceName, DateTime.Now, GetValidStatusForNewServer());
                }

                if (result != null)
                {
                    result.Version = registrationInfo.Version;
                    // A null revision, as passed by the one-argument overload, leaves
                    // ImportedRevision as it was.
                    if (revision.HasValue)
                    {
                        result.ImportedRevision = revision.Value;
                    }
                    result.SaveOrUpdate();
                }
            },
            "Не удалось пройти авторизацию");

            return result;
        }

        /// <summary>
        /// Loads an existing server and undeletes it. If it was deleted or banned, its status is
        /// checked again against the license.
        /// </summary>
        private RegisteredServer GetUpdatedRegisteredServer(Guid id)
        {
            RegisteredServer result = EntitiesManager.GetById<RegisteredServer>(id);
            bool changed = false;

            if (result.IsDeleted)
            {
                result.MarkDeleted(false);
                changed = true;
            }

            // A banned server is re-evaluated on every registration, so it becomes Enabled once
            // the license allows more active servers.
            if (result.Status == ServerInstanceStatus.Banned)
            {
                changed = true;
            }

            if (changed)
            {
                result.Status = GetValidStatusForNewServer();
            }

            // BanReason is cleared whenever the resulting status is not Banned.
            if (result.Status != ServerInstanceStatus.Banned)
            {
                result.BanReason = null;
            }

            return result;
        }

        /// <summary>
        /// Status for a server that is new or being re-admitted. It is Enabled without a license;
        /// otherwise it is Banned when active servers already reach the limit. Example: a limit of
        /// 5 with 5 active gives Banned, and 4 active gives Enabled.
        /// </summary>
        private ServerInstanceStatus GetValidStatusForNewServer()
        {
            if (!LicenseManager.IsLicensed())
            {
                return ServerInstanceStatus.Enabled;
            }

            if (LicenseManager.GetActiveServersNum() >= LicenseManager.GetPosLimit())
            {
                return ServerInstanceStatus.Banned;
            }

            return ServerInstanceStatus.Enabled;
        }

        /// <summary>
        /// Stamps one shared time on the flagged fields and always on WhenLastConnected. The server
        /// goes through RegisterServerIfNecessary again, so its version is saved again, and an
        /// empty InstanceId makes this call do nothing.
        /// </summary>
        protected virtual void UpdateRegisteredServerDates(RegistrationInfo info, bool replication, bool offlineRequests, bool eventsReplication)
        {
            RunSafeTransacted(() =>
            {
                var currenttime = DateTime.Now;
                RegisteredServer instance = RegisterServerIfNecessary(info);
                if (instance == null)
                {
                    return;
                }

                if (replication)
                {
                    instance.WhenLastEntitiesReplicated = currenttime;
                }

                if (offlineRequests)
                {
                    instance.WhenLastRequestsExported = currenttime;
                }

                if (eventsReplication)
                {
                    instance.WhenLastEventsExported = currenttime;
                }

                instance.WhenLastConnected = currenttime;
            }, "Ошибка обновления информации о сервере");
        }

        /// <summary>
        /// Throws a fault exception, with an English and a Russian message, when EntitiesManager
        /// reports replication as disabled.
        /// </summary>
        protected virtual void ValidateReplicationEnabled()
        {
            if (EntitiesManager.IsReplicationDisabled)
            {
                LOG.Warn("Replication disabled");
                throw CreateFaultException("Replication disabled", "Репликация отключена");
            }
        }
    }
}
