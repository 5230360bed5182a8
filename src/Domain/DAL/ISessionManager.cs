using System;

namespace Brarovo.Card.Domain.DAL
{
    public interface ISessionManager
    {
        /// <summary>Joins the open transaction of this thread or runs the action in one of its own.</summary>
        void RunTransacted(Action action);
    }
}
