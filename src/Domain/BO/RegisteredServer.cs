/*
 * The main server's record of a POS server: its identity, version, status and ban reason, the
 * revision it has imported, and when it last replicated, exported and connected.
 */
using System;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>A POS server known to the main server.</summary>
    public class RegisteredServer : BaseEntity
    {
        /// <summary>
        /// Protected, so code outside the class hierarchy must use the constructor that sets the
        /// id.
        /// </summary>
        protected RegisteredServer()
        {
        }

        public RegisteredServer(Guid id, string name, DateTime registrationDate, ServerInstanceStatus status)
        {
            // The caller supplies the id, which matches the assigned id generator in
            // MappingFactory; nothing is generated here.
            Id = id;
            InstanceName = name;
            RegistrationDate = registrationDate;
            Status = status;
        }

        public string InstanceName { get; set; }

        public string Version { get; set; }

        public ServerInstanceStatus Status { get; set; }

        public string BanReason { get; set; }

        public long ImportedRevision { get; set; }

        public DateTime RegistrationDate { get; set; }

        public DateTime? WhenLastEntitiesReplicated { get; set; }

        public DateTime? WhenLastRequestsExported { get; set; }

        public DateTime? WhenLastEventsExported { get; set; }

        public DateTime? WhenLastConnected { get; set; }

        public override string ToString()
        {
            return string.Format("Server {0} ({1})", InstanceName, Id);
        }
    }
}
