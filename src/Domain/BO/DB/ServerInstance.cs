namespace Brarovo.Card.Domain.BO.DB
{
    /// <summary>This server's identity: one row, created at the first start.</summary>
    public class ServerInstance : BaseEntity
    {
        public string InstanceName { get; set; }

        public bool IsReplicationDisabled { get; set; }

        public ServerInstanceStatus Status { get; set; }

        public string BanReason { get; set; }

        public long ImportedRevision { get; set; }
    }
}
