/*
 * Keeps replication parts in memory, grouped per instance id in a concurrent dictionary of lists.
 * The dictionary handles concurrent lookups, while each list is locked on itself for every add,
 * removal and search. Callers add parts, look them up by revision, and prune old revisions or
 * whole instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Brarovo.Card.Domain.BO.Replication;
using Brarovo.Card.Domain;

namespace Brarovo.Card.Presentation.Helpers
{
	public abstract class ReplicationPartCacheBase<T> where T : ReplicationPartBase
	{
		protected readonly ConcurrentDictionary<Guid, List<T>> PartsByInstances = new ConcurrentDictionary<Guid, List<T>>();
        private readonly Func<Guid, List<T>> createPartList = guid => new List<T>(100);

		/// <summary>
		/// Keeps only parts whose Revision is at least the given one: with revision 5, parts at 3
		/// and 4 go and 5 stays. An unknown instance gets an empty list registered.
		/// </summary>
		public void DeleteLessThanRevision(Guid instanceId, long revision)
		{
            var parts = PartsByInstances.GetOrAdd(instanceId, createPartList);
		    lock (parts)
		    {
			    if (!parts.Any())
			    {
				    return;
			    }

		        parts.RemoveAll(part => part.Revision < revision);
		    }
		}

		public void DeleteAll(Guid instanceId)
		{
		    List<T> t;
            // Drops the instance's whole list; an unknown id is ignored.
            PartsByInstances.TryRemove(instanceId, out t);
		}

        /// <summary>
        /// There is no duplicate check, so the same revision can be stored twice.
        /// </summary>
        public void AddPart(Guid instanceId, T part)
        {
            var parts = PartsByInstances.GetOrAdd(instanceId, createPartList);
		    lock (parts)
		    {
		        parts.Add(part);
		    }
        }
	}

    public class ReplicationPartCache : ReplicationPartCacheBase<ReplicationPart>
	{
        public ReplicationPart GetPartByRevisionAndPart(Guid instanceId, long revision, long partNum)
		{
            List<ReplicationPart> parts;
            if (PartsByInstances.TryGetValue(instanceId, out parts))
            {
                lock (parts)
                {
                    // Returns the first match in insertion order, or null when nothing matches.
                    return parts.FirstOrDefault(part => part.Revision == revision && part.Part == partNum);
                }
		    }
            return null;
		}
    }

    public class ReplicationPermanentPartCache : ReplicationPartCacheBase<ReplicationPermanentPart>
    {
        public ReplicationPermanentPart GetPartByRevision(Guid instanceId, long revision)
        {
            List<ReplicationPermanentPart> parts;
            if (PartsByInstances.TryGetValue(instanceId, out parts))
            {
                lock (parts)
                {
                    return parts.FirstOrDefault(part => part.Revision == revision);
                }
            }
            return null;
        }
    }
}
