/*
 * Minimal entity contract: an id and a deletion mark.
 */
using System;

namespace Brarovo.Card.Domain.BO.DB
{
    public interface IEntity
    {
        Guid Id { get; }

        void MarkDeleted(bool deleted);
    }
}
