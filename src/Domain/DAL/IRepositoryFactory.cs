/*
 * Hands out one repository per entity type. Types with extra queries get their own interface; the
 * rest get the generic IRepository. RepositoryFactory implements this over an entities manager.
 */
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface IRepositoryFactory
    {
        IAccessorRepository Accessor { get; }

        ICardAccessorRepository CardAccessor { get; }

        IOrganizationRepository Organization { get; }

        IClientRepository Client { get; }

        IRepository<AccountType> AccountType { get; }

        IAccessorGroupRepository AccessorGroup { get; }

        ICounterTypeRepository CounterType { get; }

        IRepository<ScheduledTask> ScheduledTask { get; }

        IServiceRepository Service { get; }

        IServiceRequestRepository ServiceRequest { get; }

        IRepository<RegisteredServer> RegisteredServer { get; }
    }
}
