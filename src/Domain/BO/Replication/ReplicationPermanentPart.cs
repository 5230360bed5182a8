using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO.Replication
{
    /// <summary>The permanent entities sent to a POS server: revision by id.</summary>
    public class ReplicationPermanentPart : ReplicationPartBase
    {
        public ReplicationPermanentPart(Guid instanceId, long revision)
        {
            InstanceId = instanceId;
            Revision = revision;
        }

        public Dictionary<Guid, long> Items { get; set; }
    }
}
