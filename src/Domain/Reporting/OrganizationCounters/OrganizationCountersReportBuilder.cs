using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.OrganizationCounters
{
    /// <summary>A row per organization and counter of the chosen counter types.</summary>
    public class OrganizationCountersReportBuilder
        : AbstractReportBuilder<OrganizationCountersReport>, IOrganizationCountersReportBuilder
    {
        public OrganizationCountersReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(OrganizationCountersReport report)
        {
            report.Items = Query<Organization>()
                .Where(organization => !organization.IsDeleted)
                .ToList()
                .OrderBy(organization => organization.Name)
                .SelectMany(organization => organization.GetActiveCounters()
                    .Where(counter => counter.Type != null && Matches(report.CounterTypes, counter.Type.Id))
                    .OrderBy(counter => counter.Type.Name)
                    .Select(counter => new OrganizationCountersItem
                        {
                            OrganizationId = organization.Id,
                            OrganizationName = organization.Name,
                            CounterTypeName = counter.Type.Name,
                            Value = counter.GetValidatedValue()
                        }))
                .ToList();
        }
    }
}
