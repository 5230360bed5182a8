using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.DAL
{
    public interface IRepository<T> where T : class
    {
        /// <summary>Rows not marked deleted.</summary>
        IList<T> GetAll();

        IList<T> GetAllLight();

        /// <summary>Rows not marked deleted whose property has one of the values.</summary>
        HashSet<T> GetAllByPropertiesList(string property, IEnumerable<string> values);

        /// <summary>The one row not marked deleted with this external id; DataAccessException otherwise.</summary>
        TEntity GetUniqueByExternalId<TEntity>(string externalId) where TEntity : class, T;

        IDictionary<Guid, long> GetIdsByRevision<TEntity>(long revision) where TEntity : class, T;

        bool Exists(Type type, Guid id);
    }
}
