using NHibernate;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>A session manager whose own transactions never write.</summary>
    public class ReadOnlySessionManager : SessionManager
    {
        public ReadOnlySessionManager(ISessionFactory factory)
            : base(factory, true)
        {
        }
    }
}
