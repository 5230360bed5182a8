using System;

namespace Brarovo.Card.Domain.Reporting.Visits
{
    public class VisitsItem
    {
        public string CardNumber { get; set; }

        public string ExternalId { get; set; }

        public DateTime CameDate { get; set; }

        public DateTime? LeftDate { get; set; }
    }
}
