using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>A template of a card type (part of it): the account types and counter types of its cards.</summary>
    public class AccessorGroupTemplate : BaseEntity
    {
        public AccessorGroupTemplate()
        {
            AccountTypes = new List<AccountType>();
            CounterTypes = new List<CounterType>();
        }

        public bool IsActive { get; set; }

        public IList<AccountType> AccountTypes { get; set; }

        public IList<CounterType> CounterTypes { get; set; }

        public override void Update(IUpdatable source)
        {
            var other = (AccessorGroupTemplate)source;
            IsActive = other.IsActive;
            PartsMerger.Replace(AccountTypes, other.AccountTypes);
            PartsMerger.Replace(CounterTypes, other.CounterTypes);
        }
    }
}
