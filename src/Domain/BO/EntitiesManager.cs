/*
 * Registers the named repositories at construction and then becomes the static Current, so the
 * last manager built receives every BaseEntity.SaveOrUpdate. Look-ups and saves wrap their session
 * work in RunTransacted, most look-ups through Call. Query instead needs a transaction the caller
 * has already opened. Revision queries return rows newer than a given revision. The instance
 * properties read the single ServerInstance row again on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.BO.Events;
using Brarovo.Card.Domain.DAL;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Owns the session handling of the running server: transactions, look-ups, saves, revision
    /// queries, repositories and this server's identity.
    /// </summary>
    public class EntitiesManager
    {
        private readonly SessionManager sessionManager;
        private readonly Dictionary<Type, object> repositories = new Dictionary<Type, object>();

        public EntitiesManager(ISessionFactory factory, ServerType serverType)
        {
            sessionManager = new SessionManager(factory, false);
            ServerType = serverType;
            EventsProcessor = new EventsProcessor();
            // The update context needs the factory before GetMinUnsavedRevision can read the
            // sequence.
            EntitiesUpdateContext.Instance.Init(factory);
            Register<Accessor>(new AccessorRepository(this));
            Register<CardAccessor>(new CardAccessorRepository(this));
            Register<Organization>(new OrganizationRepository(this));
            Register<Service>(new ServiceRepository(this));
            Register<ServiceRequest>(new ServiceRequestRepository(this));
            Register<ExternalServiceRequest>(new ExternalServiceRequestRepository(this));
            Register<Client>(new ClientRepository(this));
            Register<AccessorGroup>(new AccessorGroupRepository(this));
            Register<CounterType>(new CounterTypeRepository(this));
            // Set last, after the repositories exist, since entity saves go through Current.
            Current = this;
        }

        /// <summary>The entities manager of the running server.</summary>
        public static EntitiesManager Current { get; private set; }

        public ServerType ServerType { get; private set; }

        public EventsProcessor EventsProcessor { get; private set; }

        #region Transactions

        public void RunTransacted(Action action)
        {
            sessionManager.RunTransacted(action);
        }

        public void RunTransactedScoped(Action action)
        {
            sessionManager.RunScoped(action);
        }

        private T Call<T>(Func<ISession, T> func)
        {
            T result = default(T);
            // The result is carried out of the transaction through the captured local.
            RunTransacted(() => result = func(SessionManager.CurrentSession));
            return result;
        }

        #endregion

        #region Look-ups

        /// <summary>The entity with this id, deleted or not; T may be a base class or an interface.</summary>
        public T GetById<T>(Guid id) where T : class
        {
            return (T)GetById(typeof(T), id);
        }

        public object GetById(Type type, Guid id)
        {
            // Returns null for an id with no row.
            return Call(session => session.CreateCriteria(type).Add(Restrictions.IdEq(id)).List().Cast<object>().FirstOrDefault());
        }

        public IList<T> GetAll<T>()
        {
            // Deleted rows are left out here, unlike in GetById and the revision queries.
            return Call(session => session.CreateCriteria(typeof(T)).Add(Restrictions.Eq("IsDeleted", false)).List<T>());
        }

        /// <summary>LINQ on the session of the open transaction; call it inside RunTransacted.</summary>
        public IQueryable<T> Query<T>()
        {
            // Unlike Call, this opens nothing. The IQueryable runs when enumerated, so it must be
            // enumerated while the caller's transaction is still open, as the offline job does
            // with ToList.
            ISession session = SessionManager.CurrentSession;
            if (session == null)
            {
                throw new InvalidOperationException("Query needs an open transaction");
            }
            return session.Query<T>();
        }

        public T GetSingleton<T>() where T : class
        {
            // Deleted rows are skipped. If several rows exist, the first one the query returns is
            // used.
            return GetAll<T>().FirstOrDefault();
        }

        public HashSet<T> GetAllByIds<T>(ICollection<Guid> ids)
        {
            // For entity types, repeated rows collapse in the set because BaseEntity equality is
            // by Id.
            return new HashSet<T>(Call(session => session.CreateCriteria(typeof(T)).Add(Restrictions.In("Id", ids.ToArray())).List<T>()));
        }

        public ICollection<Guid> GetExistingIds<T>(ICollection<Guid> ids)
        {
            return new HashSet<Guid>(Call(session => session.CreateCriteria(typeof(T))
                .Add(Restrictions.In("Id", ids.ToArray()))
                .SetProjection(Projections.Id())
                .List<Guid>()));
        }

        /// <summary>Rows changed after the revision, deleted ones included.</summary>
        public IList<T> GetByRevision<T>(long revision)
        {
            // The comparison is strictly greater, so passing the last revision already held
            // returns only newer rows.
            return Call(session => session.CreateCriteria(typeof(T)).Add(Restrictions.Gt("Revision", revision)).List<T>());
        }

        public IDictionary<Guid, long> GetIdsByRevision<T>(long revision)
        {
            // Example: for revision 10 with rows at 11 and 12, this maps their ids to 11 and 12
            // without loading the entities.
            return Call(session => session.CreateCriteria(typeof(T))
                .Add(Restrictions.Gt("Revision", revision))
                .SetProjection(Projections.ProjectionList().Add(Projections.Id()).Add(Projections.Property("Revision")))
                .List<object[]>()
                .ToDictionary(row => (Guid)row[0], row => (long)row[1]));
        }

        public IRepository<T> GetRepository<T>() where T : class
        {
            object repository;
            // A type with no registered repository gets a generic Repository, created once and
            // cached. The lock keeps two threads from caching different ones.
            lock (repositories)
            {
                if (!repositories.TryGetValue(typeof(T), out repository))
                {
                    repository = new Repository<T>(this);
                    repositories[typeof(T)] = repository;
                }
            }
            return (IRepository<T>)repository;
        }

        private void Register<T>(IRepository<T> repository) where T : class
        {
            // Only the constructor calls this, so it takes no lock.
            repositories[typeof(T)] = repository;
        }

        #endregion

        #region Saving

        /// <summary>Saves a new entity or reattaches a changed one to the open transaction.</summary>
        public void SaveOrUpdate(object entity)
        {
            RunTransacted(() =>
            {
                ISession session = SessionManager.CurrentSession;
                // An entity already in the session is only marked saved, because the session
                // tracks it and flushes its changes.
                if (session.Contains(entity))
                {
                    SessionManager.MarkSaved(entity);
                    return;
                }
                try
                {
                    session.SaveOrUpdate(entity);
                }
                catch (NonUniqueObjectException)
                {
                    // Another instance with the same id is already in the session, so Merge copies
                    // this entity's state onto that instance.
                    session.Merge(entity);
                }
            });
        }

        public void AddEntity(object entity)
        {
            // Save always inserts, unlike SaveOrUpdate.
            RunTransacted(() => SessionManager.CurrentSession.Save(entity));
        }

        #endregion

        #region Server instance

        private ServerInstance Instance
        {
            // Nothing is cached: each property below queries the row again.
            get { return GetSingleton<ServerInstance>(); }
        }

        public Guid InstanceId
        {
            get { return Instance.Id; }
        }

        public string InstanceName
        {
            get { return Instance.InstanceName; }
        }

        public ServerInstanceStatus InstanceStatus
        {
            get { return Instance.Status; }
        }

        public string BanReason
        {
            get { return Instance.BanReason; }
        }

        public bool IsReplicationDisabled
        {
            get { return Instance.IsReplicationDisabled; }
        }

        public long ImportedRevision
        {
            get { return Instance.ImportedRevision; }
        }

        public void UpdateInstanceName(string newName)
        {
            // The instance row and its mirror RegisteredServer row are loaded and renamed in one
            // transaction, with no explicit save call.
            RunTransacted(() =>
            {
                ServerInstance instance = Instance;
                instance.InstanceName = newName;
                // This server's entry among the registered servers shares its id and may be
                // absent.
                var self = GetById<RegisteredServer>(instance.Id);
                if (self != null)
                {
                    self.InstanceName = newName;
                }
            });
        }

        public void UpdateReplicationDisabledFlag(bool disabled)
        {
            RunTransacted(() => Instance.IsReplicationDisabled = disabled);
        }

        public static string GetVersion()
        {
            // The version of the assembly that holds this class.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        #endregion
    }
}
