/*
 * Records one use of a service between a source and a destination, and undoes it on Abort. Abort
 * refuses a request already ABORTED, then hands ReverseMovements to the current entities manager's
 * RunTransacted. ReverseMovements reads back the account and counter movements stored for this
 * request, applies each in reverse, sets the status to ABORTED, and saves the request and the
 * owners touched. IsAbortable builds on IsActive and also needs a financial service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.BO.Tx;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>One use of a service; its account and counter changes are its movements (Domain.BO.Tx).</summary>
    public class ServiceRequest : BaseEntity
    {
        public Service Service { get; set; }

        public Accountable Source { get; set; }

        public Accountable Destination { get; set; }

        public decimal Value { get; set; }

        public Guid ClientRequestId { get; set; }

        public DateTime Date { get; set; }

        public ServiceRequestStatus Status { get; set; }

        /// <summary>The request whose additional services made this one, null for a direct request.</summary>
        public ServiceRequest ParentRequest { get; set; }

        public int OrderIndex { get; set; }

        public bool IsAutomatic { get; set; }

        /// <summary>Not aborted.</summary>
        public bool IsActive()
        {
            return Status != ServiceRequestStatus.ABORTED;
        }

        /// <summary>Financial and not aborted.</summary>
        public bool IsAbortable()
        {
            // A request with no service is never abortable, whatever its status.
            return IsActive() && Service != null && Service.IsFinancial();
        }

        /// <summary>Reverses the request's movements and sets it ABORTED; aborting twice is refused.</summary>
        public void Abort()
        {
            if (Status == ServiceRequestStatus.ABORTED)
            {
                throw new BusinessProcessException(
                    string.Format("Service request {0} is already aborted.", Id),
                    "Операция уже отменена.");
            }
            // The reversal, the status change and the saves all run inside one RunTransacted call.
            EntitiesManager.Current.RunTransacted(ReverseMovements);
        }

        private void ReverseMovements()
        {
            EntitiesManager manager = EntitiesManager.Current;
            // Copied to a local so the query predicates compare against a plain Guid.
            Guid id = Id;
            // A set, so an owner touched by several movements is saved only once.
            var changed = new HashSet<Accountable>();

            // Increases are given back before decreases are taken, so that no account dips below its floor on the way.
            var accountMovements = manager.Query<AccountMovement>()
                .Where(movement => movement.Request.Id == id)
                .ToList()
                .OrderBy(movement => movement.Amount);
            // Movements with no account are skipped. Example: stored amounts +20 and -30 sort as
            // -30, +20, so the account first gains 30, then loses 20.
            foreach (var movement in accountMovements.Where(movement => movement.Account != null))
            {
                movement.Account.ChangeValue(-movement.Amount);
                changed.Add(movement.Account.Owner);
            }

            var counterMovements = manager.Query<CounterMovement>()
                .Where(movement => movement.Request.Id == id)
                .ToList();
            DateTime now = DateTime.Now;
            foreach (var movement in counterMovements.Where(movement => movement.Counter != null))
            {
                AbstractCounter counter = movement.Counter;
                // Example: a validated value of 3 and a recorded use of 5 give -2.
                decimal value = counter.GetValidatedValue() - movement.Amount;
                // With -2 and a counter whose type has a period, the value becomes 0; with no type
                // or no period, -2 is kept.
                if (value < 0 && counter.Type != null && counter.Type.Period != null)
                {
                    // The counted period has moved on: the use no longer counts.
                    value = 0;
                }
                counter.Value = value;
                counter.LastChangeDate = now;
                counter.SaveOrUpdate();
                var accountableCounter = counter as AccountableCounter;
                if (accountableCounter != null)
                {
                    changed.Add(accountableCounter.Owner);
                }
                // An account counter's owner is an account, so that account's owner is the
                // accountable saved.
                var accountCounter = counter as AccountCounter;
                if (accountCounter != null && accountCounter.Owner != null)
                {
                    changed.Add(accountCounter.Owner.Owner);
                }
            }

            Status = ServiceRequestStatus.ABORTED;
            SaveOrUpdate();
            // Owners are saved after the request; null owners are skipped.
            foreach (var accountable in changed.Where(accountable => accountable != null))
            {
                accountable.SaveOrUpdate();
            }
        }

        public override string ToString()
        {
            return string.Format("ServiceRequest {0} ({1}, {2}, {3})", Id, Service, Value, Status);
        }
    }
}
