/*
 * Serializable answer to a service execution: the request id it answers, its date, the resulting
 * value and a list of accounts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class ServiceResponse
    {
        [DataMember]
        public Guid RequestId { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public decimal Value { get; set; }

        [DataMember]
        public List<Account> Accounts { get; set; }
    }
}
