using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.Reporting.OperationsList
{
    public class OperationsListReport
    {
        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public bool IncludeDeletedCards { get; set; }

        public List<OperationsListItem> Items { get; set; }
    }
}
