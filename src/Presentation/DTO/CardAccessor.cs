/*
 * Card-type accessor that adds a number, a creation date, an optional owner, an optional time to
 * live and a parent-validators flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class CardAccessor : Accessor
    {
        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public DateTime CreationDate { get; set; }

        [DataMember]
        public Guid? OwnerId { get; set; }

        [DataMember]
        public int? TimeToLive { get; set; }

        [DataMember]
        public bool UseParentValidators { get; set; }

        /// <summary>
        /// Keeps the base errors and adds one when the inherited ExternalId, treated here as the
        /// card track, is null, empty or whitespace; Number is not checked.
        /// </summary>
        public override IList<string> ValidateBeforeSave()
        {
            var errors = base.ValidateBeforeSave();
            if (string.IsNullOrWhiteSpace(ExternalId))
            {
                errors.Add("Card track (ExternalId) is empty");
            }
            return errors;
        }
    }
}
