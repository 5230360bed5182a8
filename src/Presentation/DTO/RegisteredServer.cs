/*
 * Registered server instance with its name, version, status and ban reason, imported revision,
 * registration date, and the times entities, requests and events were last exchanged and it last
 * connected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class RegisteredServer : Entity
    {
        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public ServerInstanceStatus Status { get; set; }

        [DataMember]
        public string BanReason { get; set; }

        /// <summary>
        /// ImportedRevision is a long, the same type as the Revision carried by Nomenclature.
        /// </summary>
        [DataMember]
        public long ImportedRevision { get; set; }

        [DataMember]
        public DateTime RegistrationDate { get; set; }

        [DataMember]
        public DateTime? WhenLastEntitiesReplicated { get; set; }

        [DataMember]
        public DateTime? WhenLastRequestsExported { get; set; }

        [DataMember]
        public DateTime? WhenLastEventsExported { get; set; }

        [DataMember]
        public DateTime? WhenLastConnected { get; set; }

        [DataMember]
        public bool IsSelf { get; set; }
    }
}
