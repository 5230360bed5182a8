using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;
using NHibernate;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Keeps one session and transaction per thread. A nested call joins them; the outermost call
    /// commits (or, read-only, rolls back) at its end and rolls back when the action throws.
    /// </summary>
    public class SessionManager : ISessionManager
    {
        [ThreadStatic]
        private static Scope current;

        private readonly ISessionFactory factory;
        private readonly bool readOnly;

        public SessionManager(ISessionFactory factory, bool readOnly)
        {
            this.factory = factory;
            this.readOnly = readOnly;
        }

        /// <summary>The session of the transaction open on this thread, or null.</summary>
        public static ISession CurrentSession
        {
            get { return current == null ? null : current.Session; }
        }

        /// <summary>Has an entity that the open session tracks written at the flush even if unchanged.</summary>
        public static void MarkSaved(object entity)
        {
            current.Saved.Add(entity);
        }

        public void RunTransacted(Action action)
        {
            if (current != null)
            {
                action();
                return;
            }
            RunScoped(action);
        }

        /// <summary>Runs the action in a session and transaction of its own, whatever is open.</summary>
        public void RunScoped(Action action)
        {
            Scope previous = current;
            var scope = new Scope();
            try
            {
                using (scope.Session = factory.WithOptions().Interceptor(new RevisionInterceptor(scope)).OpenSession())
                using (ITransaction transaction = scope.Session.BeginTransaction())
                {
                    current = scope;
                    if (readOnly)
                    {
                        scope.Session.FlushMode = FlushMode.Manual;
                    }
                    try
                    {
                        action();
                        if (readOnly)
                        {
                            transaction.Rollback();
                        }
                        else
                        {
                            transaction.Commit();
                        }
                    }
                    catch
                    {
                        if (transaction.IsActive)
                        {
                            transaction.Rollback();
                        }
                        throw;
                    }
                }
            }
            finally
            {
                current = previous;
                if (scope.Revision.HasValue)
                {
                    EntitiesUpdateContext.Instance.Release(scope.Revision.Value);
                }
            }
        }

        internal class Scope
        {
            public ISession Session;

            public long? Revision;

            /// <summary>Entities saved again while tracked: they are written, and stamped, at the flush.</summary>
            public readonly HashSet<object> Saved = new HashSet<object>();
        }
    }
}
