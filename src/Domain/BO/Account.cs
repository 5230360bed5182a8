using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>An account of an accountable (part of it).</summary>
    public class Account : BaseEntity, ICountable<AccountCounter>
    {
        public Account()
        {
            Counters = new List<AccountCounter>();
        }

        public Accountable Owner { get; set; }

        public AccountType Type { get; set; }

        public decimal Value { get; set; }

        public IList<AccountCounter> Counters { get; set; }

        /// <summary>
        /// Changes the value by the amount and saves the account. A decrease that takes the value below
        /// the account's floor (see <see cref="CountersUtil.GetLeftMinValue"/>) is refused.
        /// </summary>
        public void ChangeValue(decimal amount)
        {
            if (amount < 0)
            {
                string code = Type == null ? null : Type.Code;
                decimal left = CountersUtil.GetLeftMinValue(code, this, false) ?? Value;
                if (left + amount < 0)
                {
                    string typeName = Type == null ? "" : Type.Name;
                    throw new BusinessProcessException(
                        string.Format("Account {0} ({1}) cannot go below its floor: available {2}, change {3}.", Id, typeName, left, amount),
                        string.Format("Недостаточно средств на счёте «{0}»: доступно {1}, требуется {2}.", typeName, Math.Max(0, left), -amount));
                }
            }
            Value += amount;
            SaveOrUpdate();
        }

        public override void Update(IUpdatable source)
        {
            var other = (Account)source;
            Type = other.Type;
            Value = other.Value;
            PartsMerger.Merge(Counters, other.Counters, counter => counter.Owner = this, counter => counter.Owner = null);
        }

        /// <summary>Makes a new account (and its counters) a part of the owner.</summary>
        internal void AttachTo(Accountable owner)
        {
            Owner = owner;
            foreach (var counter in Counters)
            {
                counter.Owner = this;
            }
        }

        public override string ToString()
        {
            return string.Format("Account {0} {1} = {2}", Id, Type, Value);
        }
    }
}
