namespace Brarovo.Card.Domain.BO.DB
{
    public interface IUpdatable : IEntity
    {
        /// <summary>Copies the editable state of the source, never its Id.</summary>
        void Update(IUpdatable source);

        void SaveOrUpdate();
    }
}
