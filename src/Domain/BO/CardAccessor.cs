/*
 * A card: an accessor with a number, a creation time set at construction, an owning client, a time
 * to live and a validator flag. Its update copies the card fields only when the source is a card
 * too.
 */
using System;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>A card.</summary>
    public class CardAccessor : Accessor
    {
        public CardAccessor()
        {
            CreationDate = DateTime.Now;
        }

        public string Number { get; set; }

        public DateTime CreationDate { get; set; }

        public Client Owner { get; set; }

        public int? TimeToLive { get; set; }

        public bool UseParentValidators { get; set; }

        /// <summary>
        /// Returns the Owner property, so the base's null answer holds only for plain accessors.
        /// </summary>
        public override Client GetActiveOwner()
        {
            return Owner;
        }

        public override void Update(IUpdatable source)
        {
            // A card may be updated from a plain accessor: then only the accessor's state is copied.
            var other = source as CardAccessor;
            if (other != null)
            {
                Number = other.Number;
                // A default creation date in the source is ignored, so the card keeps its own.
                if (other.CreationDate != default(DateTime))
                {
                    CreationDate = other.CreationDate;
                }
                Owner = other.Owner;
                TimeToLive = other.TimeToLive;
                UseParentValidators = other.UseParentValidators;
            }
            base.Update(source);
        }

        public override string ToString()
        {
            return string.Format("Card {0} {1} ({2})", Number, ExternalId, Id);
        }
    }
}
