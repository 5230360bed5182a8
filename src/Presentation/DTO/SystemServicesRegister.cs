/*
 * Serializable entity holding three full service objects, for system activation, deactivation and
 * blocking, rather than their ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class SystemServicesRegister : Entity
    {
        [DataMember]
        public Service SystemActivationService { get; set; }

        [DataMember]
        public Service SystemDeactivationService { get; set; }

        [DataMember]
        public Service SystemBlockService { get; set; }
    }
}
