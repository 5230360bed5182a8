/*
 * WCF contract for administering the card system. It extends the shared read operations with add,
 * update and remove calls for account types, accessor groups, organizations, accessors, clients,
 * services, service types, counter types and scheduled tasks, plus bulk creation, card import,
 * group service execution, and control of registered servers and replication. Add and update calls
 * take a whole DTO, while remove calls take only the entity's Guid. Every operation declares
 * CardServiceFault as its typed fault.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Brarovo.Card.Presentation.DTO;

namespace Brarovo.Card.Presentation.Interface
{
    [ServiceContract]
    public interface IManagementService : ICardService
    {
        /// <summary>
        /// Takes only a Guid and names no entity type, unlike the typed remove calls below.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UnmarkDeleted(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<AccountType> GetAccountTypes();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void AddAccountType(AccountType accountTypeDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void RemoveAccountType(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UpdateAccountType(AccountType accountTypeDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void AddAccessorGroup(AccessorGroup accessorGroupDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void RemoveAccessorGroup(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UpdateAccessorGroup(AccessorGroup accessorGroupDTO);

        /// <summary>
        /// Returns an IList of accessor groups; GetAccessorGroup below fetches one by Guid, and the
        /// inherited GetAccessorGroups returns an ICollection.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        IList<AccessorGroup> GetAllAccessorGroupsLight();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        AccessorGroup GetAccessorGroup(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void AddOrganization(Organization organizationDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void RemoveOrganization(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UpdateOrganization(Organization organizationDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        IList<Organization> GetAllOrganizationsLight();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        Organization GetOrganization(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void AddAccessor(Accessor accessorDTO);

        /// <summary>
        /// Bulk counterpart of AddAccessor taking a collection of accessor DTOs in one call;
        /// AddClients below follows the same shape.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void AddAccessors(ICollection<Accessor> accessorDTOs);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void RemoveAccessor(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UpdateAccessor(Accessor accessorDTO);

        /// <summary>
        /// Lists and fetches CardAccessor DTOs, a type separate from the Accessor DTO that the add,
        /// update and remove calls use.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        IList<CardAccessor> GetAllCardAccessorsLight();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        CardAccessor GetCardAccessor(Guid id);

        /// <summary>
        /// Creates accessors from a single creation config rather than from individual DTOs.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void GroupAddAccessors(GroupAccessorsCreationConfig config);

        /// <summary>
        /// WCF requires distinct operation names, so this overload is published as
        /// GroupAddAccessorsWithServices; it also takes a list of service execution descriptions.
        /// </summary>
        [OperationContract(Name = "GroupAddAccessorsWithServices"), FaultContract(typeof(CardServiceFault))]
        void GroupAddAccessors(GroupAccessorsCreationConfig config, IList<GroupServiceExecutionDescription> services);

        /// <summary>
        /// Unlike the other add calls, this one returns a value, an int, and takes a FilterType
        /// alongside the cards.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        int ImportCards(IList<CardImportInfo> cards, FilterType filterType);

        /// <summary>
        /// Takes the same CardImportInfo items as ImportCards but pairs them with an
        /// AssociationStrategy and returns nothing.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UpdateCardsByImportInfo(IList<CardImportInfo> cards, AssociationStrategy associationStrategy);

        /// <summary>
        /// Identifies accessors by strings rather than Guids and takes the same service execution
        /// descriptions as GroupAddAccessorsWithServices.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void ExecuteForGroup(IList<string> accessors, IList<GroupServiceExecutionDescription> services);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void AddClient(Client clientDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void RemoveClient(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void AddClients(ICollection<Client> clientDTOs);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UpdateClient(Client clientDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        IList<Client> GetAllClientsLight();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        Client GetClient(Guid id);

        /// <summary>
        /// The Service DTO carries related services, accessor groups and organizations as Guid
        /// lists rather than as nested objects.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void AddService(Service serviceDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void RemoveService(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UpdateService(Service serviceDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        IList<Service> GetAllServicesLight();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        Service GetService(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void AddServiceType(ServiceType serviceTypeDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void RemoveServiceType(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UpdateServiceType(ServiceType serviceTypeDTO);

        /// <summary>
        /// Returns all service types as an ICollection; this contract has no call that fetches a
        /// single service type.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<ServiceType> GetServiceTypes();

        /// <summary>
        /// Counter types are read only through the inherited GetCounterTypes, so this contract adds
        /// just add, remove and update for them.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void AddCounterType(CounterType counterTypeDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void RemoveCounterType(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UpdateCounterType(CounterType counterTypeDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void AddScheduledTask(ScheduledTask scheduledTask);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void RemoveScheduledTask(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UpdateScheduledTask(ScheduledTask scheduledTask);

        /// <summary>
        /// Carries a ById suffix, unlike GetService or GetClient, which also take a Guid under a
        /// plain name.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ScheduledTask GetScheduledTaskById(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        IList<ScheduledTask> GetAllScheduledTasksLight();

        /// <summary>
        /// Registered servers can be listed and removed through this contract but not added.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        IList<RegisteredServer> GetAllRegisteredServers();

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void RemoveRegisteredServer(Guid id);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void UpdateInstanceName(Guid id, string newName);

        /// <summary>
        /// Returns a ServerInstance DTO with the instance name, replication flag, enabled or banned
        /// status, ban reason and imported revision.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ServerInstance GetCurrentServerInstance();

        /// <summary>
        /// The flag is named disable, matching the sense of ServerInstance.IsReplicationDisabled
        /// rather than that of an enable flag.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void ChangeReplicationActivityFlag(bool disable);
    }
}
