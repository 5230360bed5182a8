using System.Collections.Generic;

namespace Brarovo.Card.Common
{
    public static class CollectionExtensions
    {
        /// <summary>Adds the items to the collection; null items add nothing.</summary>
        public static void AddToList<T>(this ICollection<T> list, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        /// <summary>Puts the source's pairs into the target (a key already there takes the source's value).</summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
        {
            if (source == null)
            {
                return;
            }
            foreach (var pair in source)
            {
                target[pair.Key] = pair.Value;
            }
        }
    }
}
