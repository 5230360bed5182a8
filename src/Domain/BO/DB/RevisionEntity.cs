namespace Brarovo.Card.Domain.BO.DB
{
    /// <summary>An entity that replicates: each save stamps the revision of its transaction.</summary>
    public abstract class RevisionEntity : BaseEntity, IRevisionEntity
    {
        public long Revision { get; set; }
    }
}
