/*
 * An NHibernate interceptor bound to one SessionManager scope. OnSave and OnFlushDirty pass
 * entities to Stamp, which ignores entities that are not revisioned. Stamp gets the scope's
 * revision through EntitiesUpdateContext.Instance.Take with NextRevision, then writes it into both
 * the entity and the state array NHibernate persists. FindDirty marks only the Revision property
 * of entities in the scope's Saved set.
 */
using System;
using Brarovo.Card.Domain.BO.DB;
using NHibernate;
using NHibernate.Type;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Stamps every inserted or changed revisioned entity with the revision of its transaction,
    /// taken from the sequence at the transaction's first such write.
    /// </summary>
    internal class RevisionInterceptor : EmptyInterceptor
    {
        private readonly SessionManager.Scope scope;

        public RevisionInterceptor(SessionManager.Scope scope)
        {
            this.scope = scope;
        }

        public override bool OnSave(object entity, object id, object[] state, string[] propertyNames, IType[] types)
        {
            return Stamp(entity, state, propertyNames);
        }

        public override bool OnFlushDirty(object entity, object id, object[] currentState, object[] previousState,
                                          string[] propertyNames, IType[] types)
        {
            return Stamp(entity, currentState, propertyNames);
        }

        /// <summary>An entity saved again while tracked counts as changed, so that it carries the revision.</summary>
        public override int[] FindDirty(object entity, object id, object[] currentState, object[] previousState,
                                        string[] propertyNames, IType[] types)
        {
            // Returning null leaves the dirty check to NHibernate's default; the index array names
            // only the Revision column.
            return entity is IRevisionEntity && scope.Saved.Contains(entity)
                ? new[] { Array.IndexOf(propertyNames, "Revision") }
                : null;
        }

        private bool Stamp(object entity, object[] state, string[] propertyNames)
        {
            var revisioned = entity as IRevisionEntity;
            if (revisioned == null)
            {
                return false;
            }
            // Only the first stamped entity of the scope draws a number; later ones reuse it, so a
            // scope carries one revision.
            if (!scope.Revision.HasValue)
            {
                scope.Revision = EntitiesUpdateContext.Instance.Take(NextRevision);
            }
            revisioned.Revision = scope.Revision.Value;
            int index = Array.IndexOf(propertyNames, "Revision");
            // The state array must change too, since NHibernate writes that array rather than the
            // entity's property; returning true reports the change.
            state[index] = scope.Revision.Value;
            return true;
        }

        private long NextRevision()
        {
            using (var command = scope.Session.Connection.CreateCommand())
            {
                // Enlisted so that the sequence is read within the session's transaction.
                scope.Session.GetCurrentTransaction().Enlist(command);
                command.CommandText = "select nextval('revision_seq')";
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }
}
