using System;

namespace Brarovo.Card.Domain.BO.DB
{
    public interface IEntity
    {
        Guid Id { get; }

        bool IsDeleted { get; }

        void MarkDeleted(bool deleted);
    }
}
