/*
 * A named, coded account type that carries a revision. Update copies the name and code, and
 * ToString shows the name.
 */
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    public class AccountType : RevisionEntity
    {
        public string Name { get; set; }

        public string Code { get; set; }

        public override void Update(IUpdatable source)
        {
            var other = (AccountType)source;
            Name = other.Name;
            Code = other.Code;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
