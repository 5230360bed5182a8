using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;

namespace Brarovo.Card.Domain.BO.DB
{
    /// <summary>
    /// Knows which revisions open transactions hold, so that a reader never reports a revision
    /// that is still being written.
    /// </summary>
    public class EntitiesUpdateContext
    {
        public static readonly EntitiesUpdateContext Instance = new EntitiesUpdateContext();

        private readonly List<long> held = new List<long>();
        private ISessionFactory factory;

        public void Init(ISessionFactory sessionFactory)
        {
            factory = sessionFactory;
        }

        /// <summary>The lowest revision held by an open transaction, else the next one to be given.</summary>
        public long GetMinUnsavedRevision()
        {
            lock (held)
            {
                if (held.Count > 0)
                {
                    return held.Min();
                }
                using (IStatelessSession session = factory.OpenStatelessSession())
                {
                    var row = session.CreateSQLQuery("select last_value, is_called from revision_seq").UniqueResult<object[]>();
                    long last = Convert.ToInt64(row[0]);
                    return (bool)row[1] ? last + 1 : last;
                }
            }
        }

        internal long Take(Func<long> next)
        {
            lock (held)
            {
                long revision = next();
                held.Add(revision);
                return revision;
            }
        }

        internal void Release(long revision)
        {
            lock (held)
            {
                held.Remove(revision);
            }
        }
    }
}
