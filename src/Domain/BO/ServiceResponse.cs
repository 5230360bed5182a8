using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>The result of a use of a service: the request and the source's accounts after it (not persisted).</summary>
    public class ServiceResponse
    {
        public Guid RequestId { get; set; }

        public DateTime Date { get; set; }

        public decimal Value { get; set; }

        public IList<Account> Accounts { get; set; }
    }
}
