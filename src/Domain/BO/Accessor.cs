/*
 * Adds activity state, dates and a group to an accountable, and fills its accounts and counters
 * from a group template. Each fill method skips null, deleted and repeated types, and types
 * already held by a live part. It then saves the accessor followed by the new parts. When nothing
 * was added, it saves nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>A card-like thing that a service can be used with.</summary>
    public class Accessor : Accountable
    {
        public ActivityStatus Activity { get; set; }

        public DateTime? ActivationDate { get; set; }

        public DateTime? DeactivationDate { get; set; }

        public AccessorGroup Group { get; set; }

        /// <summary>The client who owns the accessor, null when it has none.</summary>
        public virtual Client GetActiveOwner()
        {
            // A plain accessor has no owner. CardAccessor overrides this to return its client.
            return null;
        }

        /// <summary>Adds an account (value 0) for each account type of the template that has none yet.</summary>
        public void AddAccountsFromTemplate(AccessorGroupTemplate template)
        {
            if (template == null || template.AccountTypes == null)
            {
                return;
            }
            var added = new List<Account>();
            // Distinct uses BaseEntity equality by Id, so a type listed twice in the template adds
            // a single account.
            foreach (var type in template.AccountTypes.Where(type => type != null && !type.IsDeleted).Distinct())
            {
                // A deleted account does not count here, so a type whose only account was deleted
                // gets a new one.
                if (Accounts.Any(existing => !existing.IsDeleted && type.Equals(existing.Type)))
                {
                    continue;
                }
                var account = new Account { Owner = this, Type = type, Value = 0 };
                Accounts.Add(account);
                added.Add(account);
            }
            // The accessor is saved first, then the new parts that name it as their owner.
            SaveNewParts(added);
        }

        /// <summary>Adds a counter for each counter type of the template that has none yet.</summary>
        public void AddCountersFromTemplate(AccessorGroupTemplate template)
        {
            if (template == null || template.CounterTypes == null)
            {
                return;
            }
            var added = new List<AccountableCounter>();
            foreach (var type in template.CounterTypes.Where(type => type != null && !type.IsDeleted).Distinct())
            {
                if (Counters.Any(existing => !existing.IsDeleted && type.Equals(existing.Type)))
                {
                    continue;
                }
                var counter = new AccountableCounter { Owner = this, Type = type, Value = 0 };
                Counters.Add(counter);
                added.Add(counter);
            }
            SaveNewParts(added);
        }

        public override void Update(IUpdatable source)
        {
            var other = (Accessor)source;
            Activity = other.Activity;
            ActivationDate = other.ActivationDate;
            DeactivationDate = other.DeactivationDate;
            Group = other.Group;
            // The base update then copies ExternalId and merges accounts and counters.
            base.Update(source);
        }

        private void SaveNewParts<T>(ICollection<T> parts)
            where T : BaseEntity
        {
            // With no part added there is no save, so calling a fill again on a complete accessor
            // writes nothing.
            if (parts.Count == 0)
            {
                return;
            }
            SaveOrUpdate();
            foreach (var part in parts)
            {
                part.SaveOrUpdate();
            }
        }
    }
}
