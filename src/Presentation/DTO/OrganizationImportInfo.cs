/*
 * Import record that names an organization and gives its external id, with no Guid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class OrganizationImportInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ExternalId { get; set; }
    }
}
