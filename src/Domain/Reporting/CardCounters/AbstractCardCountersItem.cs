/*
 * Card identity columns shared by the rows of both card counter reports.
 */
using System;

namespace Brarovo.Card.Domain.Reporting.CardCounters
{
    public abstract class AbstractCardCountersItem
    {
        public Guid CardId { get; set; }

        public string CardNumber { get; set; }

        public string ExternalId { get; set; }
    }
}
