using System.Linq;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.SoldCards
{
    /// <summary>Cards of the chosen types created in the span, counted per card type.</summary>
    public class SoldCardsReportBuilder : AbstractReportBuilder<SoldCardsReport>, ISoldCardsReportBuilder
    {
        public SoldCardsReportBuilder(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        protected override void Fill(SoldCardsReport report)
        {
            report.Items = GetCards(report.AccessorGroups, report.IncludeDeletedCards)
                .Where(card => IsInSpan(card.CreationDate, report.DateFrom, report.DateTo))
                .GroupBy(card => card.Group == null ? null : card.Group.Name)
                .OrderBy(group => group.Key)
                .Select(group => new SoldCardsItem { AccessorGroupName = group.Key, Count = group.Count() })
                .ToList();
        }
    }
}
