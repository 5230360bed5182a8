/*
 * Builds a grid of cards by counter types. The column list is fixed first. Then, for each card
 * from GetCards, the value of its active counter of each column type is looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    /// <summary>
    /// A row per card of the chosen types with one value per chosen counter type, in the order of CounterTypes
    /// (null when the card has no such counter; no chosen types = all counter types by name).
    /// </summary>
    public class ConfigurableCardCountersReportBuilder
        : AbstractReportBuilder<ConfigurableCardCountersReport>, IConfigurableCardCountersReportBuilder
    {
        public ConfigurableCardCountersReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(ConfigurableCardCountersReport report)
        {
            // With no chosen types, the columns are all non-deleted counter types ordered by name,
            // filtered in memory. Chosen types are used exactly as given, so deleted types and
            // repeated ids become columns too.
            List<Guid> counterTypes = report.CounterTypes != null && report.CounterTypes.Count > 0
                ? report.CounterTypes
                : Query<CounterType>().ToList()
                    .Where(type => !type.IsDeleted)
                    .OrderBy(type => type.Name)
                    .Select(type => type.Id)
                    .ToList();

            report.Items = GetCards(report.AccessorGroups, report.IncludeDeletedCards)
                .Select(card =>
                    {
                        // Active counters with no Type are dropped so that the lookup below can
                        // read counter.Type.Id.
                        var counters = card.GetActiveCounters().Where(counter => counter.Type != null).ToList();
                        return new ConfigurableCardCountersItem
                            {
                                CardId = card.Id,
                                CardNumber = card.Number,
                                ExternalId = card.ExternalId,
                                Values = counterTypes
                                    .Select(typeId => counters
                                        .Where(counter => counter.Type.Id == typeId)
                                        .Select(counter => (decimal?)counter.GetValidatedValue())
                                        .FirstOrDefault())
                                    .ToList()
                            };
                    })
                .ToList();
        }
    }
}
