/*
 * Generic repository over an entities manager: plain reads go to the manager, while criteria and
 * LINQ queries run inside its RunTransacted and return their result through a captured local. The
 * criteria path (List) always adds IsDeleted = false, so GetAllByPropertiesList,
 * GetUniqueByExternalId and the lookups built on List never see deleted rows; Unique then demands
 * exactly one row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.Exceptions;
using NHibernate.Criterion;

namespace Brarovo.Card.Domain.DAL
{
    public class Repository<T> : IRepository<T> where T : class
    {
        protected readonly EntitiesManager EntitiesManager;

        public Repository(EntitiesManager entitiesManager)
        {
            EntitiesManager = entitiesManager;
        }

        public IList<T> GetAll()
        {
            return EntitiesManager.GetAll<T>();
        }

        public IList<T> GetAllLight()
        {
            // Same as GetAll; no lighter loading is done here.
            return GetAll();
        }

        public HashSet<T> GetAllByPropertiesList(string property, IEnumerable<string> values)
        {
            // Values are boxed for Restrictions.In; an empty list returns an empty set without a
            // query.
            object[] list = values.Cast<object>().ToArray();
            if (list.Length == 0)
            {
                return new HashSet<T>();
            }
            return new HashSet<T>(List<T>(Restrictions.In(property, list)));
        }

        public TEntity GetUniqueByExternalId<TEntity>(string externalId) where TEntity : class, T
        {
            return Unique(List<TEntity>(Restrictions.Eq("ExternalId", externalId)), externalId);
        }

        public IDictionary<Guid, long> GetIdsByRevision<TEntity>(long revision) where TEntity : class, T
        {
            return EntitiesManager.GetIdsByRevision<TEntity>(revision);
        }

        public bool Exists(Type type, Guid id)
        {
            // True when the entities manager finds a row of that type and id.
            return EntitiesManager.GetById(type, id) != null;
        }

        /// <summary>Rows of TEntity not marked deleted that meet the criterion.</summary>
        protected IList<TEntity> List<TEntity>(ICriterion criterion)
        {
            IList<TEntity> result = null;
            // The lambda fills result, which is read only after RunTransacted returns; criteria go
            // through DAL.SessionManager.CurrentSession.
            EntitiesManager.RunTransacted(() => result = DAL.SessionManager.CurrentSession
                .CreateCriteria(typeof(TEntity))
                .Add(Restrictions.Eq("IsDeleted", false))
                .Add(criterion)
                .List<TEntity>());
            return result;
        }

        /// <summary>Runs a LINQ query on T in the open transaction, or in one of its own.</summary>
        protected TResult Query<TResult>(Func<IQueryable<T>, TResult> query)
        {
            TResult result = default(TResult);
            EntitiesManager.RunTransacted(() => result = query(EntitiesManager.Query<T>()));
            return result;
        }

        protected static TEntity Unique<TEntity>(IList<TEntity> found, string key)
        {
            // Example: zero rows throws the not-found message with the key, and two rows throw the
            // several-found message; only a single row is returned.
            if (found.Count != 1)
            {
                throw new DataAccessException(found.Count == 0
                    ? string.Format("Объект {0} не найден.", key)
                    : string.Format("Найдено несколько объектов {0}.", key));
            }
            return found[0];
        }
    }
}
