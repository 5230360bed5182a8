/*
 * Registration details for one instance: its id, name and version, and whether it is banned along
 * with the reason; unlike RegisteredServer it has a bool instead of a status enum.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class RegistrationInfo
    {
        [DataMember]
        public Guid InstanceId { get; set; }

        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public bool IsBanned { get; set; }

        [DataMember]
        public string BanReason { get; set; }
    }
}
