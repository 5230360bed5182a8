/*
 * A named, revisioned service type: Update copies the name from another ServiceType, and ToString
 * prints the name.
 */
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    public class ServiceType : RevisionEntity
    {
        public string Name { get; set; }

        public override void Update(IUpdatable source)
        {
            Name = ((ServiceType)source).Name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
