using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.SoldCards
{
    public class SoldCardsReport
    {
        public List<Guid> AccessorGroups { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public bool IncludeDeletedCards { get; set; }

        public List<SoldCardsItem> Items { get; set; }
    }
}
