using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.Reporting.Visits
{
    public class VisitsReport
    {
        public List<Guid> AccessorGroups { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public bool IncludeDeletedCards { get; set; }

        public string CameServiceExternalId { get; set; }

        public string LeftServiceExternalId { get; set; }

        public List<VisitsItem> Items { get; set; }
    }
}
