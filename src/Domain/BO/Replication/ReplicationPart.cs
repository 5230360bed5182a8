/*
 * Adds a part number and a list of ids to the instance and revision held by ReplicationPartBase.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO.Replication
{
    /// <summary>One numbered part of the partable entities (clients and accessors): their ids.</summary>
    public class ReplicationPart : ReplicationPartBase
    {
        public ReplicationPart()
        {
            Items = new List<Guid>();
        }

        public ReplicationPart(Guid instanceId, long revision, long part, List<Guid> items)
        {
            InstanceId = instanceId;
            Revision = revision;
            Part = part;
            // A null list becomes an empty one, so Items is non-null after either constructor.
            Items = items ?? new List<Guid>();
        }

        public long Part { get; set; }

        public List<Guid> Items { get; set; }
    }
}
