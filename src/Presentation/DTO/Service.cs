/*
 * Serializable description of a service: its name, external id and mapping, system flag, optional
 * type, strategies, and the Guid lists of additional services, accessor groups and organizations.
 * Those id lists follow the XxxIds naming that ObjectMapper pairs with entity collections named
 * Xxxs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class Service : Entity
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ExternalId { get; set; }

        [DataMember]
        public List<string> ExternalMapping { get; set; }

        [DataMember]
        public bool IsSystem { get; set; }

        [DataMember]
        public Guid? ServiceTypeId { get; set; }

        [DataMember]
        public List<Strategy> Strategies { get; set; }

        [DataMember]
        public List<Guid> AdditionalServiceIds { get; set; }

        [DataMember]
        public List<Guid> AccessorGroupIds { get; set; }

        [DataMember]
        public List<Guid> OrganizationIds { get; set; }

        public override IList<string> ValidateBeforeSave()
        {
            // Appends to the base entity's errors; a null, empty or whitespace-only name is the
            // only check added here.
            var errors = base.ValidateBeforeSave();
            if (string.IsNullOrWhiteSpace(Name))
            {
                errors.Add("Name is empty");
            }
            return errors;
        }
    }
}
