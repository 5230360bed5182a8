/*
 * A revisioned task that ties a name and a cron expression to a Service.
 */
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    public class ScheduledTask : RevisionEntity
    {
        public string Name { get; set; }

        public Service Service { get; set; }

        public string CronExpression { get; set; }

        /// <summary>
        /// Copies the fields directly, sharing Service by reference.
        /// </summary>
        public override void Update(IUpdatable source)
        {
            var other = (ScheduledTask)source;
            Name = other.Name;
            Service = other.Service;
            CronExpression = other.CronExpression;
        }
    }
}
