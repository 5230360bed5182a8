using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Copies lists in Update: owned parts are merged by Id, lists of other entities are replaced.
    /// </summary>
    internal static class PartsMerger
    {
        /// <summary>
        /// Updates the parts of the target that the source has, adds the new ones (attach sets their
        /// owner) and drops the ones the source no longer has (detach
        /// clears their owner, then they are marked deleted). Saving the owner saves its parts (cascade).
        /// </summary>
        public static void Merge<T>(IList<T> target, IEnumerable<T> source, Action<T> attach, Action<T> detach)
            where T : BaseEntity
        {
            if (ReferenceEquals(target, source))
            {
                return;
            }
            var sourceParts = source == null ? new List<T>() : source.Where(part => part != null).Distinct().ToList();

            var removed = target.Where(part => sourceParts.All(s => s.Id != part.Id)).ToList();
            foreach (var part in removed)
            {
                target.Remove(part);
                if (detach != null)
                {
                    detach(part);
                }
                part.MarkDeleted(true);
            }

            foreach (var part in sourceParts)
            {
                var existing = target.FirstOrDefault(p => p.Id == part.Id);
                if (existing == null)
                {
                    target.Add(part);
                    if (attach != null)
                    {
                        attach(part);
                    }
                }
                else if (!ReferenceEquals(existing, part))
                {
                    existing.Update(part);
                }
            }
        }

        /// <summary>Replaces the items of a list of references (or values) in place.</summary>
        public static void Replace<T>(IList<T> target, IEnumerable<T> source)
        {
            if (ReferenceEquals(target, source))
            {
                return;
            }
            var items = source == null ? new List<T>() : source.ToList();
            target.Clear();
            foreach (var item in items)
            {
                target.Add(item);
            }
        }
    }
}
