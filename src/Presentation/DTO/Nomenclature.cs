/*
 * Bundles reference lists into one message, covering clients, organizations, account types,
 * groups, cards, other accessors, services and their types, counter types and scheduled tasks,
 * along with the system services register and revision data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class Nomenclature
    {
        [DataMember]
        public List<Client> Clients { get; set; }

        [DataMember]
        public List<Organization> Organizations { get; set; }

        [DataMember]
        public List<AccountType> AccountTypes { get; set; }

        [DataMember]
        public List<AccessorGroup> AccessorGroups { get; set; }

        /// <summary>
        /// Cards are kept apart from OtherAccessors and typed as CardAccessor, even though
        /// CardAccessor is itself an Accessor.
        /// </summary>
        [DataMember]
        public List<CardAccessor> Cards { get; set; }

        [DataMember]
        public List<Accessor> OtherAccessors { get; set; }

        [DataMember]
        public List<Service> Services { get; set; }

        [DataMember]
        public List<ServiceType> ServiceTypes { get; set; }

        [DataMember]
        public List<CounterType> CounterTypes { get; set; }

        [DataMember]
        public List<ScheduledTask> ScheduledTasks { get; set; }

        [DataMember]
        public SystemServicesRegister SystemServicesRegister { get; set; }

        [DataMember]
        public long Revision { get; set; }

        [DataMember]
        public RevisionInfo RevisionInfo { get; set; }
    }
}
