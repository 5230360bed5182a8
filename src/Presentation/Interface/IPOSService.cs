/*
 * WCF contract for point-of-sale clients. It extends the shared read operations with lookups of
 * accessors and organizations by string, execution of an operation between a source and a
 * destination, accessor creation, aborts, recent operation history, client authorization, and the
 * services available to an accessor group.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Brarovo.Card.Presentation.DTO;

namespace Brarovo.Card.Presentation.Interface
{
    [ServiceContract]
    public interface IPOSService : ICardService
    {
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        Accessor GetAccessor(string identifier);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        Accessor GetAccessorByNumber(string number);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        Organization GetOrganization(string identifier);

        /// <summary>
        /// TransactionFlowOption.Allowed lets a client's transaction flow into this call when the
        /// binding supports it, without requiring one; Execute below takes the same arguments
        /// without this attribute.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        ServiceResponse ExecuteTransactional(Guid id, Processable sourceDTO, Processable destinationDTO, string operation, decimal value);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ServiceResponse Execute(Guid id, Processable sourceDTO, Processable destinationDTO, string operation, decimal value);

        /// <summary>
        /// Published as ExecuteByIds because WCF operation names must be unique; the accessor and
        /// organization arrive as strings instead of Processable DTOs.
        /// </summary>
        [OperationContract(Name = "ExecuteByIds"), FaultContract(typeof(CardServiceFault))]
        ServiceResponse Execute(Guid id, string accessor, string organization, string operation, decimal value);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void CreateAccessor(Accessor accessorDTO);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        bool Abort(Accessor accessorDTO, Guid requestId);

        /// <summary>
        /// Published as AbortByValue; it takes an accessor external id and a value instead of an
        /// Accessor DTO and a request id.
        /// </summary>
        [OperationContract(Name = "AbortByValue"), FaultContract(typeof(CardServiceFault))]
        bool Abort(string accessorExternalId, decimal value);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        bool AbortLastOperation(string accessorExternalId);

        /// <summary>
        /// The caller chooses how many operations to return and whether ones that cannot be aborted
        /// are included.
        /// </summary>
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        IList<ServiceRequest> GetLastOperationsByAccessor(string accessorExternalId, bool includeNotAbortable, int number);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        AuthorizedClient RequestAuthorization(string provider, string client);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        ICollection<AuthorizedService> GetServicesForAccessorGroup(Guid accessorGroupId, string organizationExternal);
    }
}
