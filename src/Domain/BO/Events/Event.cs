/*
 * Persisted record of one server event: its time, the numeric type code, text and optional
 * organization and accessor ids, which ToString prints.
 */
using System;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO.Events
{
    /// <summary>Something that happened on the server (see <see cref="EventType"/>).</summary>
    public class Event : BaseEntity
    {
        public DateTime Date { get; set; }

        /// <summary>
        /// Holds an EventType.Code, not the EventType itself.
        /// </summary>
        public int TypeCode { get; set; }

        public string Text { get; set; }

        public Guid? OrganizationId { get; set; }

        public Guid? AccessorId { get; set; }

        public override string ToString()
        {
            return string.Format("Event {0} {1:s} [{2}] {3}", Id, Date, TypeCode, Text);
        }
    }
}
