/*
 * A client that owns cards and may belong to an organization. Update copies its fields and
 * replaces its notification periods with those of the source.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    public class Client : RevisionEntity
    {
        public Client()
        {
            NotificationPeriods = new List<IntervalType>();
        }

        public string Name { get; set; }

        public string Code { get; set; }

        public string EMail { get; set; }

        /// <summary>
        /// Uses IntervalType, the same enumeration as a counter type's Period.
        /// </summary>
        public IList<IntervalType> NotificationPeriods { get; set; }

        public Organization Organization { get; set; }

        public override void Update(IUpdatable source)
        {
            var other = (Client)source;
            Name = other.Name;
            Code = other.Code;
            EMail = other.EMail;
            Organization = other.Organization;
            PartsMerger.Replace(NotificationPeriods, other.NotificationPeriods);
        }

        public override string ToString()
        {
            return string.Format("Client {0} {1}", Code, Name);
        }
    }
}
