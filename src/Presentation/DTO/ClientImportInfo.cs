/*
 * Import record for a client that spells its e-mail property Email, where the Client entity uses
 * EMail, and nests the organization as its own import record.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class ClientImportInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public List<IntervalType> NotificationPeriods { get; set; }

        [DataMember]
        public OrganizationImportInfo Organization { get; set; }
    }
}
