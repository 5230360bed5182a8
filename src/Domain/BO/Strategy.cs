using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.BO.Tx;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// A part of a service: how a use changes the accounts of the strategy's account type.
    /// Amount = value x Coefficient when financial, else Coefficient; the source's account changes by
    /// the amount and the destination's account by minus the amount.
    /// </summary>
    public class Strategy : BaseEntity
    {
        public AccountType AccountType { get; set; }

        public decimal Coefficient { get; set; }

        public bool IsFinancial { get; set; }

        public bool IsActive { get; set; }

        /// <summary>The code of the strategy's account type.</summary>
        public string GetCode()
        {
            return AccountType == null ? null : AccountType.Code;
        }

        /// <summary>The accountable's account of the strategy's account type, null when it has none.</summary>
        public Account GetSourceAccount(Accountable accountable)
        {
            if (accountable == null || accountable.Accounts == null || AccountType == null)
            {
                return null;
            }
            return accountable.Accounts.FirstOrDefault(account => account != null && !account.IsDeleted && AccountType.Equals(account.Type));
        }

        /// <summary>Whether the accountable has an account of the strategy's account type.</summary>
        public bool IsAcceptableSource(Accountable accountable)
        {
            return GetSourceAccount(accountable) != null;
        }

        public decimal GetAmount(decimal value)
        {
            return IsFinancial ? value * Coefficient : Coefficient;
        }

        /// <summary>
        /// Applies the strategy for the request: changes the accounts of the source and the destination
        /// (each if it has one of the type) and records every change as an account movement.
        /// </summary>
        /// <returns>The accounts changed.</returns>
        public IList<Account> Apply(ServiceRequest request, Accountable source, Accountable destination, decimal value)
        {
            var changed = new List<Account>();
            decimal amount = GetAmount(value);
            if (amount == 0)
            {
                return changed;
            }
            ChangeAccount(request, GetSourceAccount(source), amount, changed);
            if (!ReferenceEquals(destination, source))
            {
                ChangeAccount(request, GetSourceAccount(destination), -amount, changed);
            }
            return changed;
        }

        private static void ChangeAccount(ServiceRequest request, Account account, decimal amount, ICollection<Account> changed)
        {
            if (account == null)
            {
                return;
            }
            account.ChangeValue(amount);
            var movement = new AccountMovement { Request = request, Account = account, Amount = amount };
            movement.SaveOrUpdate();
            changed.Add(account);
        }

        public override void Update(IUpdatable source)
        {
            var other = (Strategy)source;
            AccountType = other.AccountType;
            Coefficient = other.Coefficient;
            IsFinancial = other.IsFinancial;
            IsActive = other.IsActive;
        }
    }
}
