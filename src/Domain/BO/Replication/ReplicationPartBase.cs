using System;

namespace Brarovo.Card.Domain.BO.Replication
{
    /// <summary>A cached part of the nomenclature prepared for a POS server at a revision.</summary>
    public abstract class ReplicationPartBase
    {
        public Guid InstanceId { get; set; }

        public long Revision { get; set; }
    }
}
