/*
 * Base WCF service contract that the POS, management and reporting contracts extend, offering
 * operations that fetch organizations, accessor groups, accessors, clients, services, counter
 * types and scheduled tasks. Every operation declares CardServiceFault as its typed fault, so
 * clients can catch that contract type.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Brarovo.Card.Presentation.DTO;

namespace Brarovo.Card.Presentation.Interface
{
    [ServiceContract]
    public interface ICardService
    {
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<Organization> GetOrganizations();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<AccessorGroup> GetAccessorGroups();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<Accessor> GetAccessors();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<Client> GetClients();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<Service> GetServices();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<CounterType> GetCounterTypes();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<ScheduledTask> GetScheduledTasks();
    }
}
