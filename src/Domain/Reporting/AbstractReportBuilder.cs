using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.DAL;

namespace Brarovo.Card.Domain.Reporting
{
    /// <summary>Base of the report builders: reads inside a transaction and holds the shared filters.</summary>
    public abstract class AbstractReportBuilder<TReport> : IReportBuilder<TReport>
    {
        private readonly EntitiesManager entitiesManager;

        protected AbstractReportBuilder(EntitiesManager entitiesManager)
        {
            this.entitiesManager = entitiesManager;
        }

        public void FillReport(TReport report)
        {
            entitiesManager.RunTransacted(() => Fill(report));
        }

        protected abstract void Fill(TReport report);

        protected IQueryable<T> Query<T>()
        {
            return entitiesManager.Query<T>();
        }

        /// <summary>Requests dated in the span (inclusive), aborted ones too, ordered by date.</summary>
        protected List<ServiceRequest> GetRequests(DateTime from, DateTime to)
        {
            return ((IServiceRequestRepository)entitiesManager.GetRepository<ServiceRequest>()).GetByPeriod(from, to).ToList();
        }

        /// <summary>Not aborted requests dated in the span.</summary>
        protected List<ServiceRequest> GetActiveRequests(DateTime from, DateTime to)
        {
            return GetRequests(from, to).Where(request => request.IsActive()).ToList();
        }

        /// <summary>Cards of the chosen types (null or empty = all), deleted ones only when asked.</summary>
        protected List<CardAccessor> GetCards(ICollection<Guid> accessorGroups, bool includeDeleted)
        {
            return Query<CardAccessor>()
                .ToList()
                .Where(card => IsCardIncluded(card, accessorGroups, includeDeleted))
                .OrderBy(card => card.Number)
                .ToList();
        }

        /// <summary>Inclusive; a "to" without time of day takes in the whole of that day.</summary>
        protected static bool IsInSpan(DateTime date, DateTime from, DateTime to)
        {
            return date >= from && date <= Util.EndOfSpan(to);
        }

        /// <summary>A null or empty filter lets everything through.</summary>
        protected static bool Matches(ICollection<Guid> filter, Guid? id)
        {
            return filter == null || filter.Count == 0 || (id != null && filter.Contains(id.Value));
        }

        protected static bool IsCardIncluded(CardAccessor card, ICollection<Guid> accessorGroups, bool includeDeleted)
        {
            return card != null
                && (includeDeleted || !card.IsDeleted)
                && Matches(accessorGroups, card.Group == null ? (Guid?)null : card.Group.Id);
        }

        /// <summary>The card of a request: whichever of source and destination is a card.</summary>
        protected static CardAccessor GetCard(ServiceRequest request)
        {
            return request.Source as CardAccessor ?? request.Destination as CardAccessor;
        }

        /// <summary>The organization of a request: source or destination, else the organization of the card's owner.</summary>
        protected static Organization GetOrganization(ServiceRequest request)
        {
            var organization = request.Source as Organization ?? request.Destination as Organization;
            if (organization != null)
            {
                return organization;
            }
            var card = GetCard(request);
            return card == null || card.Owner == null ? null : card.Owner.Organization;
        }

        protected static string GetServiceName(ServiceRequest request)
        {
            return request.Service == null ? null : request.Service.Name;
        }
    }
}
