/*
 * Serializable view of a server instance: its name, whether replication is off, its enabled or
 * banned status with a ban reason, and the revision it has imported.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class ServerInstance : Entity
    {
        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public bool IsReplicationDisabled { get; set; }

        [DataMember]
        public ServerInstanceStatus Status { get; set; }

        [DataMember]
        public string BanReason { get; set; }

        [DataMember]
        public long ImportedRevision { get; set; }
    }
}
