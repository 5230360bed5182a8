/*
 * WCF contract for exchanging data with a main server: uploading service requests and events,
 * pulling nomenclature from a revision on, refreshing registration info, and forcing offline
 * processing of given ids. Every call except ForceOfflineProcessing carries the caller's
 * RegistrationInfo.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Brarovo.Card.Presentation.DTO;

namespace Brarovo.Card.Presentation.Interface
{
    [ServiceContract]
    public interface IMainServerService
    {
        [OperationContract, FaultContract(typeof(CardServiceFault))]
        bool UploadServiceRequests(List<ExternalServiceRequest> serviceRequests, RegistrationInfo registrationInfo);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        bool UploadEvents(IList<Event> events, RegistrationInfo registrationInfo);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        Nomenclature GetNomenclature(long minRevision, RegistrationInfo registrationInfo);

        /// <summary>
        /// Published as GetNomenclatureByRevisionInfo because WCF operation names must be unique;
        /// it asks by a revision and data part pair instead of a bare minimum revision.
        /// </summary>
        [OperationContract(Name = "GetNomenclatureByRevisionInfo"), FaultContract(typeof(CardServiceFault))]
        Nomenclature GetNomenclature(RevisionInfo revisionInfo, RegistrationInfo registrationInfo);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        RegistrationInfo GetUpdatedRegistrationInfo(RegistrationInfo registrationInfo);

        [OperationContract, FaultContract(typeof(CardServiceFault))]
        void ForceOfflineProcessing(ICollection<Guid> ids);
    }
}
