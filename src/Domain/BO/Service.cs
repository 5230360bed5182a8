/*
 * UseService runs Use in one transaction. Use checks the card accessors unless the service is
 * system, saves a processed ServiceRequest, applies the active strategies and counts the use on
 * matching counters. For registered system services it also switches accessor activity, then saves
 * every accountable that changed. The response carries the first accessor's accounts. Update
 * copies another service by replacing its reference lists and merging its strategies by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.BO.Tx;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>An operation that a till runs on a card.</summary>
    public class Service : RevisionEntity
    {
        /// <summary>
        /// Every list starts empty, so the filters below meet a null list only if a setter assigns
        /// one.
        /// </summary>
        public Service()
        {
            ExternalMapping = new List<string>();
            Strategies = new List<Strategy>();
            AdditionalServices = new List<Service>();
            AccessorGroups = new List<AccessorGroup>();
            Organizations = new List<Organization>();
        }

        public string Name { get; set; }

        public string ExternalId { get; set; }

        /// <summary>Other operation codes a till may send for this service.</summary>
        public IList<string> ExternalMapping { get; set; }

        public bool IsSystem { get; set; }

        public ServiceType ServiceType { get; set; }

        public IList<Strategy> Strategies { get; set; }

        /// <summary>Services run after this one.</summary>
        public IList<Service> AdditionalServices { get; set; }

        /// <summary>Card types the service is allowed for (empty = any).</summary>
        public IList<AccessorGroup> AccessorGroups { get; set; }

        /// <summary>Organizations the service is allowed for (empty = any).</summary>
        public IList<Organization> Organizations { get; set; }

        /// <summary>Whether the service has an active financial strategy.</summary>
        public bool IsFinancial()
        {
            return GetActiveStrategies().Any(strategy => strategy.IsFinancial);
        }

        public IList<Strategy> GetActiveStrategies()
        {
            // Skips null, inactive and deleted strategies and returns a new list in the stored
            // order.
            return Strategies.Where(strategy => strategy != null && strategy.IsActive && !strategy.IsDeleted).ToList();
        }

        /// <summary>The Id as upper-case text: counters with this code count the uses of the service.</summary>
        public string GetStringUpperId()
        {
            // CountUse compares codes with ==, which is case-sensitive, so a counter counts only
            // if its code is exactly this upper-case text.
            return Id.ToString().ToUpperInvariant();
        }

        /// <summary>
        /// Uses the service: checks the card, saves a processed request, applies the active strategies,
        /// counts the use, sets the card's activity for a system service and puts the request and the
        /// additional services into <see cref="ServiceRequestContext.Instance"/>.
        /// </summary>
        public ServiceResponse UseService(Accountable source, Accountable destination, decimal value, Guid clientRequestId)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            ServiceResponse response = null;
            // Use runs inside one RunTransacted call, so all its saves share one transaction; the
            // lambda captures its result in response.
            EntitiesManager.Current.RunTransacted(() => response = Use(source, destination, value, clientRequestId));
            return response;
        }

        private ServiceResponse Use(Accountable source, Accountable destination, decimal value, Guid clientRequestId)
        {
            // One timestamp serves validation, the request date and the counter change dates.
            DateTime now = DateTime.Now;
            // Distinct stops a card that is both source and destination from being checked or
            // updated twice; an Accountable that is not an Accessor is left out.
            var accessors = new[] { source, destination }.OfType<Accessor>().Distinct().ToList();
            // Validation is skipped for system services, and SetActivity runs only for them, so an
            // activation service can reach a card that is not ACTIVE.
            if (!IsSystem)
            {
                foreach (var accessor in accessors)
                {
                    ValidateAccessor(accessor, now);
                }
            }

            var request = new ServiceRequest
                {
                    Service = this,
                    Source = source,
                    Destination = destination,
                    Value = value,
                    ClientRequestId = clientRequestId,
                    Date = now,
                    Status = ServiceRequestStatus.PROCESSED
                };
            // The request is saved before the strategies and counter movements that refer to it.
            request.SaveOrUpdate();

            // Accountables whose accounts or counters change are saved too, so that they replicate.
            var changed = new HashSet<Accountable>();
            // Each account returned by Apply marks its owner as changed, and the HashSet saves
            // each owner once however many accounts it has.
            foreach (var strategy in GetActiveStrategies())
            {
                foreach (var account in strategy.Apply(request, source, destination, value))
                {
                    changed.Add(account.Owner);
                }
            }

            if (CountUse(request, source, now))
            {
                changed.Add(source);
            }
            // When source and destination are the same object, the use is counted once, so a
            // counter at 4 goes to 5, not 6.
            if (!ReferenceEquals(destination, source) && CountUse(request, destination, now))
            {
                changed.Add(destination);
            }

            if (IsSystem)
            {
                SetActivity(accessors);
            }

            foreach (var accountable in changed.Where(accountable => accountable != null))
            {
                accountable.SaveOrUpdate();
            }

            var context = ServiceRequestContext.Instance;
            context.ServiceRequest = request;
            // Null and deleted additional services are dropped, and the result is a new list.
            context.AdditionalServices = AdditionalServices.Where(service => service != null && !service.IsDeleted).ToList();

            // Accounts come from the first accessor, or from source when neither side is an
            // Accessor, with null and deleted accounts left out.
            return new ServiceResponse
                {
                    RequestId = request.Id,
                    Date = request.Date,
                    Value = value,
                    Accounts = (accessors.FirstOrDefault() ?? source).Accounts.Where(account => account != null && !account.IsDeleted).ToList()
                };
        }

        private static void ValidateAccessor(Accessor accessor, DateTime now)
        {
            // The checks run in order: status, then start date, then end date. The first failure
            // throws a BusinessProcessException carrying two texts.
            if (accessor.Activity != ActivityStatus.ACTIVE)
            {
                throw new BusinessProcessException(
                    string.Format("Accessor {0} is not active ({1}).", accessor.ExternalId, accessor.Activity),
                    string.Format("Карта {0} не активна.", accessor.ExternalId));
            }
            // The bounds are exclusive: a card can be used at exactly its ActivationDate or
            // DeactivationDate, and a null date sets no limit.
            if (accessor.ActivationDate != null && now < accessor.ActivationDate.Value)
            {
                throw new BusinessProcessException(
                    string.Format("Accessor {0} is not active until {1}.", accessor.ExternalId, accessor.ActivationDate),
                    string.Format("Карта {0} начнёт действовать с {1:dd.MM.yyyy}.", accessor.ExternalId, accessor.ActivationDate));
            }
            if (accessor.DeactivationDate != null && now > accessor.DeactivationDate.Value)
            {
                throw new BusinessProcessException(
                    string.Format("Accessor {0} expired at {1}.", accessor.ExternalId, accessor.DeactivationDate),
                    string.Format("Срок действия карты {0} истёк {1:dd.MM.yyyy}.", accessor.ExternalId, accessor.DeactivationDate));
            }
        }

        /// <summary>Counts the use on the accountable's counters whose code is the service's Id (+1 each).</summary>
        /// <returns>Whether a counter changed.</returns>
        private bool CountUse(ServiceRequest request, Accountable accountable, DateTime now)
        {
            var counted = false;
            string code = GetStringUpperId();
            foreach (var counter in accountable.GetActiveCounters().Where(counter => counter.Code == code))
            {
                // For example, at 9 with MaxValue 10 the use makes 10 and passes; at 10 the next
                // use would make 11 and throws.
                decimal next = counter.GetValidatedValue() + 1;
                // A counter with no type or no MaxValue has no limit.
                decimal? max = counter.Type == null ? null : counter.Type.MaxValue;
                // The check comes before the counter changes, so a counter over its limit is not
                // written.
                if (max != null && next > max.Value)
                {
                    throw new BusinessProcessException(
                        string.Format("Service {0} uses exceeded for {1}: limit {2}.", Name, accountable, max),
                        string.Format("Превышено допустимое количество использований операции «{0}» ({1}).", Name, max));
                }
                counter.Value = next;
                counter.LastChangeDate = now;
                counter.SaveOrUpdate();
                // Each increment is recorded as a movement of 1 tied to the request.
                var movement = new CounterMovement { Request = request, Counter = counter, Amount = 1 };
                movement.SaveOrUpdate();
                counted = true;
            }
            return counted;
        }

        private void SetActivity(IEnumerable<Accessor> accessors)
        {
            // Only the first SystemServicesRegister is used; without one, no activity changes.
            var register = EntitiesManager.Current.GetAll<SystemServicesRegister>().FirstOrDefault();
            if (register == null)
            {
                return;
            }
            ActivityStatus? activity = null;
            // This service is matched against the activation, deactivation and block services in
            // turn; for example, the block service sets SUSPENDED.
            if (Equals(register.SystemActivationService))
            {
                activity = ActivityStatus.ACTIVE;
            }
            else if (Equals(register.SystemDeactivationService))
            {
                activity = ActivityStatus.NOT_ACTIVE;
            }
            else if (Equals(register.SystemBlockService))
            {
                activity = ActivityStatus.SUSPENDED;
            }
            // A system service that is none of the three changes no accessor.
            if (activity == null)
            {
                return;
            }
            foreach (var accessor in accessors)
            {
                accessor.Activity = activity.Value;
                accessor.SaveOrUpdate();
            }
        }

        public override void Update(IUpdatable source)
        {
            // Throws InvalidCastException when source is not a Service.
            var other = (Service)source;
            Name = other.Name;
            ExternalId = other.ExternalId;
            IsSystem = other.IsSystem;
            ServiceType = other.ServiceType;
            // Reference and value lists are replaced in place, so this object keeps its own list
            // instances.
            PartsMerger.Replace(ExternalMapping, other.ExternalMapping);
            PartsMerger.Replace(AdditionalServices, other.AdditionalServices);
            PartsMerger.Replace(AccessorGroups, other.AccessorGroups);
            PartsMerger.Replace(Organizations, other.Organizations);
            // Strategies are merged by Id, which updates the existing strategy objects. No attach
            // or detach actions are passed, so owners are not set on added strategies or cleared
            // on removed ones, though removed ones are still marked deleted.
            PartsMerger.Merge(Strategies, other.Strategies, null, null);
        }

        public override string ToString()
        {
            return string.Format("Service {0} ({1})", Name, ExternalId);
        }
    }
}
