/*
 * Base for card service controllers that turn domain entities into DTOs and back through
 * assemblers resolved from AssemblerLocator, with persistence handled by EntitiesManager. Reads
 * load entities, then assemble DTOs inside an OtisHelper.InBatch scope. Writes validate DTOs,
 * assemble templates, and save them inside RunSafeTransacted. Failures in the wrapped helpers pass
 * through WrapException and CreateFaultException, which produce FaultException<CardServiceFault>
 * with reason text in the ru-ru culture. AssemblerLocator and EntitiesManager must be set before
 * any helper is called.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using JetBrains.Annotations;
using log4net;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Presentation.Assembler;
using Brarovo.Card.Presentation.DTO;
using Brarovo.Card.Presentation.Interface;
using Brarovo.Card.Presentation.Otis;
#endregion

namespace Brarovo.Card.Presentation.Controller
{
    public abstract class BaseCardController : ICardService
    {

        /// <summary>
        /// Leaves AssemblerLocator and EntitiesManager null, so a derived class using this
        /// constructor must assign them through the protected setters before calling any helper.
        /// </summary>
        protected BaseCardController()
        {
            
        }

        protected BaseCardController(
            AssemblerLocator assemblerLocator,
            Domain.BO.EntitiesManager entitiesManager
        ) : this()
        {
            AssemblerLocator = assemblerLocator;
            EntitiesManager = entitiesManager;

        }

        /// <summary>
        /// Supplies the IAssembler for each Target/Source pair; some paths pass the result through
        /// ValidateAssemblerNotNull, others call it directly.
        /// </summary>
        protected AssemblerLocator AssemblerLocator { get; set; }
        protected Domain.BO.EntitiesManager EntitiesManager { get; set; }
        /// <summary>
        /// Nothing in this class assigns or reads Repositories.
        /// </summary>
        protected Domain.DAL.IRepositoryFactory Repositories { get; set; }

        #region Retrieve
        /// <summary>
        /// Loads every Source entity through its repository's GetAll and converts the list; errors
        /// are wrapped by RunSafe in GetBOAsDTO, with no transaction.
        /// </summary>
        protected IList<Target> GetAllBOAsDTO<Target, Source>()
            where Target : class
            where Source : class, IEntity
        {
            return GetBOAsDTO<Target, Source>(() => EntitiesManager.GetRepository<Source>().GetAll());
        }

        protected Target GetDTOById<Target, Source>(Guid id)
            where Target : class
            where Source : class, IEntity
        {
            // Unlike GetBOAsDTO(Guid), the lookup, the assembler resolution and the assembly all
            // run inside a transaction, so failures at any of these steps come back as wrapped
            // faults.
            return CallSafeTransacted(() =>
            {
                using (OtisHelper.InBatch())
                {
                    var entity = EntitiesManager.GetById<Source>(id);
                    var assembler = AssemblerLocator.GetAssembler<Target, Source>();
                    return assembler.AssembleFrom(entity);
                }
            }, @"Невозможно получить объект по идентификатору.");
        }

        /// <summary>
        /// Same path as GetAllBOAsDTO, but uses the repository's GetAllLight query instead of
        /// GetAll.
        /// </summary>
        protected IList<Target> GetAllBOAsDTOLight<Target, Source>()
            where Target : class
            where Source : class, IEntity
        {
            return GetBOAsDTO<Target, Source>(() => EntitiesManager.GetRepository<Source>().GetAllLight());
        }

        /// <summary>
        /// Shared list path: it logs, then runs the retriever and the conversion inside RunSafe, so
        /// any exception becomes a fault; the converted list leaves the lambda through the captured
        /// result variable.
        /// </summary>
        private IList<Target> GetBOAsDTO<Target, Source>(Func<IList<Source>> boRetriever)
            where Target : class
            where Source : class, IEntity
        {
            LOG.DebugFormat(@"Request to get all objects of type {0}", typeof(Source));
            IList<Target> result = null;
            RunSafe(() =>
                    {
                        var sources = boRetriever();
                        result = ConvertBOsToDTOs<Target, Source>(sources);
                    }, @"Невозможно получить данные.");
            // Reached only when RunSafe did not throw; the guard covers an assembler that returned
            // null, so logging still works and reports 0.
            int count = result == null ? 0 : result.Count;
            LOG.DebugFormat(@"All {0} objects of type {1} retrieved", count, typeof(Source));
            return result;
        }

        /// <summary>
        /// Converts one object with no assembler null check and no exception wrapping; it is
        /// virtual so derived controllers can change the mapping.
        /// </summary>
        protected virtual Target ConvertBoToDto<Target, Source>(Source bo) where Target : class where Source : class
        {
            var assembler = AssemblerLocator.GetAssembler<Target, Source>();
            Target res;
            // As in the other read-side conversions, assembly runs inside an OtisHelper.InBatch
            // scope that is disposed as soon as AssembleFrom returns.
            using (OtisHelper.InBatch())
            {
                res = assembler.AssembleFrom(bo);
            }
            return res;
        }

        protected virtual IList<Target> ConvertBOsToDTOs<Target, Source>(IList<Source> boList)
            where Target : class
            where Source : class
        {
            // A null input yields a new empty list rather than null, so callers can always read
            // Count.
            if (boList != null)
            {
                IAssembler<Target, Source> assembler = AssemblerLocator.GetAssembler<Target, Source>();
                ValidateAssemblerNotNull(assembler);
                IList<Target> result;
                using (OtisHelper.InBatch())
                {
                    result = assembler.AssembleFrom(boList);
                }
                return result;
            }
            return new List<Target>();
        }

        /// <summary>
        /// The fault names both types, for example "Cannot find assembler for conversion 'X' -&gt;
        /// 'Y'", and carries no front message.
        /// </summary>
        protected virtual void ValidateAssemblerNotNull<Target, Source>(IAssembler<Target, Source> assembler)
            where Target : class
            where Source : class
        {
            if (assembler == null)
            {
                throw CreateFaultException(
                    string.Format("Cannot find assembler for conversion '{0}' -> '{1}'", typeof (Source),
                        typeof (Target)), null);
            }
        }

        /// <summary>
        /// The assembler is resolved and checked before CallSafe, so a missing-assembler fault is
        /// thrown directly; only the entity lookup and assembly are wrapped, and nothing runs in a
        /// transaction.
        /// </summary>
        protected Target GetBOAsDTO<Target, Source>(Guid id)
            where Target : class
            where Source : class, IEntity
        {
            var assembler = AssemblerLocator.GetAssembler<Target, Source>();
            ValidateAssemblerNotNull(assembler);
            return CallSafe(() =>
            {
                var entity = EntitiesManager.GetById<Source>(id);
                using (OtisHelper.InBatch())
                {
                    return assembler.AssembleFrom(entity);
                }
            }, @"Невозможно получить данные.");
        }

        #endregion

        #region Create

        protected Target AddBOFromDTO<Target, Source>(Source dto)
            where Target : class, IUpdatable
            where Source : Entity

        {
            // The null check happens here because the list path below would otherwise accept a
            // one-element list holding null.
            if (dto == null)
            {
                var message = string.Format("DTO is null. Cannot add object of type {0}", typeof(Target));
                LOG.ErrorFormat(message);
                throw CreateFaultException(message, "Невозможно добавить объект");
            }


            LOG.DebugFormat("Request to add {0}: {1}.", typeof (Target), dto);
            // Reuses the batch add path with a one-element list, then insists on exactly one
            // result before returning it.
            var dtos = new List<Source>{ dto };
            var result = AddBOsFromDTOs<Target, Source>(dtos);
            ValidateSingleResultCollection(result);
            LOG.DebugFormat("{0} added.", typeof (Target));
            return result[0];
        }

        /// <summary>
        /// Requires exactly one item: null, zero and more than one each throw their own fault.
        /// </summary>
        private void ValidateSingleResultCollection<T>(ICollection<T> collection) where T : class, IUpdatable
        {
            if (collection == null)
            {
                throw CreateFaultException("Cannot get returned objects: result collection is null", null);
            }
            if (collection.Count == 0)
            {
                throw CreateFaultException("Cannot get returned objects: number of object is 0", null);
            }
            if (collection.Count > 1)
            {
                throw CreateFaultException("Cannot get returned objects: number of object is greater then 1", null);
            }
        }

        protected IList<Target> AddBOsFromDTOs<Target, Source>(ICollection<Source> dtos)
            where Target : class, IUpdatable
            where Source : Entity
        {
            if (dtos == null)
            {
                LOG.Error("Collection of DTOs is null");
                throw CreateFaultException("Collection of DTOs is null",
                                           "Невозможно добавить список объектов");
            }

            // All DTOs are validated before anything is saved, so a single invalid DTO stops the
            // whole batch before the transaction starts.
            foreach (var dto in dtos)
            {
                Validate(dto);
            }

            LOG.DebugFormat("Request to add {0} of {1}", dtos.Count, typeof (Target));
            var assembler = AssemblerLocator.GetAssembler<Target, Source>();
            ValidateAssemblerNotNull(assembler);

            var result = new List<Target>();
            // Every DTO is saved in one transaction; one Target is created per DTO, so three DTOs
            // yield three new objects in input order.
            RunSafeTransacted(() =>
            {
                foreach (var dto in dtos)
                {
                    // Activator.CreateInstance needs a public parameterless constructor on Target.
                    // The new object takes its state from the assembled template through Update
                    // and is then saved.
                    var template = Activator.CreateInstance<Target>();
                    template.Update(assembler.AssembleFrom(dto));
                    template.SaveOrUpdate();
                    // Items are added inside the transaction; if a later DTO throws, the method
                    // throws and this partial list is never returned.
                    result.Add(template);
                }
            }, @"Невозможно добавить данные");
            LOG.DebugFormat("Objects {0} added", typeof (Target));
            return result;
        }

        #endregion

        #region Remove

        protected void RemoveBO<Target>(Guid id, string message) where Target : class, IEntity
        {
            // The entity is fetched outside any transaction; a null result becomes a fault whose
            // front text includes the unknown id.
            var bo = EntitiesManager.GetById<Target>(id);

            if (bo == null)
                throw CreateFaultException("Unknown identifier.",
                                           string.Format("Невозможно удалить данные. Неизвестный идентификатор {0}.",
                                                         id));
            LOG.DebugFormat("Request to remove {0} with id {1}.", typeof (Target), bo.Id);
            // Deletion sets MarkDeleted(true) rather than removing the row, and runs in the scoped
            // transaction with the caller's message as the front error.
            RunSafeTransactedScoped(() => bo.MarkDeleted(true), message);
        }

        #endregion

        #region Update

        protected void UpdateBOFromDTO<Target, Source>(Source dto)
            where Target : class, IUpdatable
            where Source : Entity
        {
            if (dto == null)
            {
                var message = string.Format("DTO is null. Cannot update {0}", typeof (Target));
                LOG.Error(message);
                throw CreateFaultException(message, "Невозможно обновить объект.");
            }
            // Validation and template assembly happen outside the transaction. Only the reload by
            // dto.Id, the copy through Update and the save run inside it.
            Validate(dto);
            LOG.DebugFormat("Request to update {0} with id {1}.", typeof (Target), dto.Id);
            var assembler = AssemblerLocator.GetAssembler<Target, Source>();
            ValidateAssemblerNotNull(assembler);
            var template = assembler.AssembleFrom(dto);
            var action = new Action(() =>
            {
                var bo = EntitiesManager.GetById<Target>(dto.Id);
                bo.Update(template);
                bo.SaveOrUpdate();
            });
            RunSafeTransacted(action, @"Невозможно обновить данные.");
            LOG.DebugFormat("{0} with id {1} updated.", typeof (Target), dto.Id);
        }
        #endregion

        /// <summary>
        /// ValidateBeforeSave returns error strings; a non-empty list throws a fault whose front
        /// message joins them with "\n", so errors "A" and "B" become "A\nB".
        /// </summary>
        private void Validate<TDto>(TDto dto) where TDto : Entity
        {
            var errorStrings = dto.ValidateBeforeSave();
            if (errorStrings != null && errorStrings.Count > 0)
            {
                throw CreateFaultException("Error while updating dto " + dto, String.Join("\n", errorStrings.ToArray()));
            }
        }

        #region BaseController

        /// <summary>
        /// Each of these service members returns the full converted list from GetAllBOAsDTO; the
        /// IList it returns satisfies the ICollection return type.
        /// </summary>
        public ICollection<Organization> GetOrganizations()
        {
            return GetAllBOAsDTO<Organization, Domain.BO.Organization>();
        }

        public ICollection<AccessorGroup> GetAccessorGroups()
        {
            return GetAllBOAsDTO<AccessorGroup, Domain.BO.AccessorGroup>();
        }

        public ICollection<Accessor> GetAccessors()
        {
            // Only CardAccessor DTOs are gathered, then exposed as the base Accessor type.
            var accessors = new List<Accessor>();

            accessors.AddRange(GetAllBOAsDTO<CardAccessor, Domain.BO.CardAccessor>());

            return accessors;
        }

        public ICollection<Client> GetClients()
        {
            return GetAllBOAsDTO<Client, Domain.BO.Client>();
        }

        public ICollection<Service> GetServices()
        {
            return GetAllBOAsDTO<Service, Domain.BO.Service>();
        }

        #endregion

        #region Transaction Related

        /// <summary>
        /// Uses the same wrapping as RunSafeTransacted but goes through
        /// EntitiesManager.RunTransactedScoped; in this class only RemoveBO uses it.
        /// </summary>
        protected virtual void RunSafeTransactedScoped(Action action, string frontErrorMessage, params object[] p)
        {
            try
            {
                EntitiesManager.RunTransactedScoped(action);
            }
            catch (Exception e)
            {
                throw WrapException(e, frontErrorMessage, p);
            }
        }

        protected virtual void RunSafeTransacted(Action action, string frontErrorMessage, params object[] p)
        {
            try
            {
                EntitiesManager.RunTransacted(action);
            }
            catch (Exception e)
            {
                throw WrapException(e, frontErrorMessage, p);
            }
        }

        protected virtual TResult CallSafeTransacted<TResult>(Func<TResult> func, string frontErrorMessage,
                                                              params object[] p)
        {
            TResult result = default(TResult);
            // The function's value leaves the lambda through the captured variable; if the
            // transaction throws, the default value is never returned.
            RunSafeTransacted(() => { result = func(); }, frontErrorMessage, p);
            return result;
        }

        /// <summary>
        /// CallSafe and RunSafe wrap errors like the transacted variants but run the delegate
        /// directly, with no transaction.
        /// </summary>
        protected virtual TResult CallSafe<TResult>(Func<TResult> func, string frontErrorMessage, params object[] p)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                throw WrapException(e, frontErrorMessage, p);
            }
        }

        protected virtual void RunSafe(Action action, string frontErrorMessage, params object[] p)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                throw WrapException(e, frontErrorMessage, p);
            }
        }

        #endregion

        #region Exception Related

        /// <summary>
        /// Builds the exception but does not throw it; callers throw the result. The front message
        /// is formatted with the params through Util.GetMessage and logged at Warn with the
        /// original exception.
        /// </summary>
        protected Exception WrapException(Exception e, string frontErrorMessage, params object[] p)
        {
            var errorMessage = Util.GetMessage(frontErrorMessage, p);
            LOG.Warn(errorMessage, e);

            // Data and business exceptions add their own front text below the caller's message.
            // Service and operation are left as empty strings.
            var dataException = e as DataAccessException;
            if (dataException != null)
            {
                return CreateFaultException("", "",
                                            e.Message,
                                            errorMessage,
                                            dataException.FrontMessage, e);
            }
            var businessException = e as BusinessProcessException;
            if (businessException != null)
            {
                return CreateFaultException("", "",
                                            e.Message,
                                            errorMessage,
                                            businessException.GetCustomFrontMessage(), e);
            }
            // Faults that already exist, such as one from ValidateAssemblerNotNull inside a
            // wrapped call, pass through unchanged so they are not wrapped twice.
            if (e is FaultException || e is CommunicationException)
            {
                return e;
            }

            // Any other exception gets an "Unexpected exception." prefix and no extra front text.
            return CreateFaultException("", "",
                                        string.Format("Unexpected exception. {0}", e.Message),
                                        errorMessage, "", e);
        }

        /// <summary>
        /// Short form with no service, operation, front detail or inner exception.
        /// </summary>
        protected virtual Exception CreateFaultException(string errorMessage,
                                                                 string mainFrontMessage)
        {
            return CreateFaultException(null, null, errorMessage, mainFrontMessage, null, null);
        }

        protected virtual Exception CreateFaultException(string service, string operation, string errorMessage,
                                                         string mainFrontMessage,
                                                         string frontMessage, [CanBeNull] Exception exception)
        {
            // The detail holds the service, the operation, the error text and the inner stack
            // trace, or null when there is no inner exception. The reason is mainFrontMessage plus
            // a space, then a newline and frontMessage only when frontMessage is non-empty, so
            // ("Cannot add", "Name empty") gives "Cannot add " followed by a newline and "Name
            // empty".
            return new FaultException<CardServiceFault>(
                new CardServiceFault(service, operation, errorMessage, exception == null ? null : exception.StackTrace),
                new FaultReason(new FaultReasonText(string.Format("{0} {1}{2}", mainFrontMessage,
                        string.IsNullOrEmpty(frontMessage) ? @"" : Environment.NewLine,
                        frontMessage ?? ""), CultureInfo.GetCultureInfo("ru-ru")))
                );
        }

        #endregion

        #region Utils

        /// <summary>
        /// A null or empty input returns an empty list; otherwise the Ids come back in enumeration
        /// order, with duplicates kept.
        /// </summary>
        protected virtual IList<Guid> GetIds<T>(ICollection<T> entities) where T : Entity
        {
            var result = new List<Guid>();
            if (entities == null || entities.Count == 0)
            {
                return result;
            }
            result.AddRange(entities.Select(entity => entity.Id));

            return result;
        }


        #endregion

        #region Operator

        /// <summary>
        /// Like the other list members, this returns every CounterType converted through
        /// GetAllBOAsDTO.
        /// </summary>
        public ICollection<CounterType> GetCounterTypes()
        {
            return GetAllBOAsDTO<CounterType, Domain.BO.CounterType>();
        }

        #endregion

        public ICollection<ScheduledTask> GetScheduledTasks()
        {
            return GetAllBOAsDTO<ScheduledTask, Domain.BO.ScheduledTask>();
        }

        #region Instance ban

        /// <summary>
        /// Only the Banned status throws; every other status passes silently.
        /// </summary>
        protected void ValidateRegistration(Domain.BO.RegisteredServer registeredServer)
        {
            if (registeredServer.Status == Domain.BO.ServerInstanceStatus.Banned)
            {
                throw CreateBanException(registeredServer.InstanceName, registeredServer.BanReason);
            }
        }
        /// <summary>
        /// The ban reason serves as both the detail text and the front message; the exception is
        /// returned for the caller to throw.
        /// </summary>
        protected Exception CreateBanException(string serverName, string banReason)
        {
            return CreateFaultException(string.Format("Server {0} is banned. Reason: {1}", serverName, banReason), banReason);
        }


        #endregion
        /// <summary>
        /// A single static logger named after the base type, so messages from these helpers appear
        /// under BaseCardController even when they come from derived controllers.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(BaseCardController));
    }
}
