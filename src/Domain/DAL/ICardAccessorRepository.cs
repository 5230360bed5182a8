/*
 * Repository contract for cards: one card by its number, or the cards of several clients by their
 * codes.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface ICardAccessorRepository : IRepository<CardAccessor>
    {
        CardAccessor GetUniqueByNumber(string number);

        IList<CardAccessor> GetCardsByClientCodes(ICollection<string> codes);
    }
}
