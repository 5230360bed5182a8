/*
 * Looks a card up by number, where exactly one row not marked deleted must match or
 * DataAccessException is thrown. Also lists the cards not deleted whose owner's code is among the
 * given client codes.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;
using NHibernate.Criterion;

namespace Brarovo.Card.Domain.DAL
{
    public class CardAccessorRepository : Repository<CardAccessor>, ICardAccessorRepository
    {
        public CardAccessorRepository(EntitiesManager entitiesManager)
            : base(entitiesManager)
        {
        }

        public CardAccessor GetUniqueByNumber(string number)
        {
            return Unique(List<CardAccessor>(Restrictions.Eq("Number", number)), number);
        }

        public IList<CardAccessor> GetCardsByClientCodes(ICollection<string> codes)
        {
            // An empty code list returns an empty list without running a query.
            if (codes.Count == 0)
            {
                return new List<CardAccessor>();
            }
            return Query(cards => cards.Where(card => !card.IsDeleted && codes.Contains(card.Owner.Code)).ToList());
        }
    }
}
