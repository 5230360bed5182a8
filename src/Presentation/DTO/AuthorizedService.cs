/*
 * Service entry for an authorized client with an optional maximum limit and optional remaining
 * uses, a name, and an external value with an array of external mappings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class AuthorizedService
    {
        [DataMember]
        public decimal? MaxLimit { get; set; }

        [DataMember]
        public decimal? UsesLeft { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string External { get; set; }

        [DataMember]
        public string[] ExternalMapping { get; set; }
    }
}
