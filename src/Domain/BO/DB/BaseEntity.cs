using System;

namespace Brarovo.Card.Domain.BO.DB
{
    /// <summary>
    /// Base of the domain entities: an assigned Guid, a mark for deletion and saving through the
    /// entities manager of the running server.
    /// </summary>
    public abstract class BaseEntity : IUpdatable
    {
        protected BaseEntity()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }

        public bool IsDeleted { get; set; }

        public void MarkDeleted(bool deleted)
        {
            IsDeleted = deleted;
            SaveOrUpdate();
        }

        public void SaveOrUpdate()
        {
            EntitiesManager.Current.SaveOrUpdate(this);
        }

        public virtual void Update(IUpdatable source)
        {
        }

        public override bool Equals(object obj)
        {
            var other = obj as BaseEntity;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
