/*
 * Each property asks the entities manager for the repository of one entity type. For types with
 * their own interface, the property casts the repository to that interface, so the registered
 * repository must implement it or the cast throws InvalidCastException.
 */
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>The repositories of the entities manager under the names the controllers use.</summary>
    public class RepositoryFactory : IRepositoryFactory
    {
        /// <summary>
        /// Every property reads from this manager; nothing is cached here, so each access calls
        /// GetRepository again.
        /// </summary>
        private readonly EntitiesManager entitiesManager;

        public RepositoryFactory(EntitiesManager entitiesManager)
        {
            this.entitiesManager = entitiesManager;
        }

        public IAccessorRepository Accessor
        {
            // Example: the repository held for Accessor must implement IAccessorRepository, as
            // AccessorRepository does.
            get { return (IAccessorRepository)entitiesManager.GetRepository<Accessor>(); }
        }

        public ICardAccessorRepository CardAccessor
        {
            get { return (ICardAccessorRepository)entitiesManager.GetRepository<CardAccessor>(); }
        }

        public IOrganizationRepository Organization
        {
            get { return (IOrganizationRepository)entitiesManager.GetRepository<Organization>(); }
        }

        public IClientRepository Client
        {
            get { return (IClientRepository)entitiesManager.GetRepository<Client>(); }
        }

        /// <summary>
        /// AccountType, ScheduledTask and RegisteredServer have no interface of their own, so their
        /// repositories are returned uncast.
        /// </summary>
        public IRepository<AccountType> AccountType
        {
            get { return entitiesManager.GetRepository<AccountType>(); }
        }

        public IAccessorGroupRepository AccessorGroup
        {
            get { return (IAccessorGroupRepository)entitiesManager.GetRepository<AccessorGroup>(); }
        }

        public ICounterTypeRepository CounterType
        {
            get { return (ICounterTypeRepository)entitiesManager.GetRepository<CounterType>(); }
        }

        public IRepository<ScheduledTask> ScheduledTask
        {
            get { return entitiesManager.GetRepository<ScheduledTask>(); }
        }

        public IServiceRepository Service
        {
            get { return (IServiceRepository)entitiesManager.GetRepository<Service>(); }
        }

        public IServiceRequestRepository ServiceRequest
        {
            get { return (IServiceRequestRepository)entitiesManager.GetRepository<ServiceRequest>(); }
        }

        public IRepository<RegisteredServer> RegisteredServer
        {
            get { return entitiesManager.GetRepository<RegisteredServer>(); }
        }
    }
}
