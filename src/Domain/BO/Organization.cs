/*
 * An Accountable that adds a name. Update casts source to Organization, copies Name and leaves the
 * rest to the base class.
 */
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    public class Organization : Accountable
    {
        public string Name { get; set; }

        public override void Update(IUpdatable source)
        {
            Name = ((Organization)source).Name;
            base.Update(source);
        }
    }
}
