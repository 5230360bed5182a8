/*
 * Base of everything that owns accounts and counters. Update copies the external id and merges
 * both part lists. It sets the owner on added parts and clears it on removed ones. It then saves
 * every counter of every account.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>Base of organizations and accessors: something with accounts and counters.</summary>
    public abstract class Accountable : RevisionEntity, ICountable<AccountableCounter>
    {
        protected Accountable()
        {
            Accounts = new List<Account>();
            Counters = new List<AccountableCounter>();
        }

        public string ExternalId { get; set; }

        public IList<Account> Accounts { get; set; }

        public IList<AccountableCounter> Counters { get; set; }

        /// <summary>The counters that are not deleted and whose type is not deleted.</summary>
        public IList<AccountableCounter> GetActiveCounters()
        {
            // A counter whose type is null is kept as active.
            return Counters
                .Where(counter => counter != null && !counter.IsDeleted && (counter.Type == null || !counter.Type.IsDeleted))
                .ToList();
        }

        public override void Update(IUpdatable source)
        {
            var other = (Accountable)source;
            ExternalId = other.ExternalId;
            PartsMerger.Merge(Accounts, other.Accounts, account => account.AttachTo(this), account => account.Owner = null);
            PartsMerger.Merge(Counters, other.Counters, counter => counter.Owner = this, counter => counter.Owner = null);
            // Every account counter is saved here after the merge, including the counters of
            // accounts that did not change.
            foreach (var counter in Accounts.SelectMany(account => account.Counters))
            {
                counter.SaveOrUpdate();
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", GetType().Name, ExternalId, Id);
        }
    }
}
