using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>A card type: cards made from it get the accounts and counters of its active template.</summary>
    public class AccessorGroup : RevisionEntity
    {
        public AccessorGroup()
        {
            Templates = new List<AccessorGroupTemplate>();
        }

        public string Name { get; set; }

        public IList<AccessorGroupTemplate> Templates { get; set; }

        /// <summary>The active template, null when there is none.</summary>
        public AccessorGroupTemplate GetActiveTemplate()
        {
            return Templates.FirstOrDefault(template => template != null && template.IsActive && !template.IsDeleted);
        }

        public override void Update(IUpdatable source)
        {
            var other = (AccessorGroup)source;
            Name = other.Name;
            PartsMerger.Merge(Templates, other.Templates, null, null);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
