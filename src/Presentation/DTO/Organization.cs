/*
 * Organization as a Processable, so it carries an external id, accounts and counters, plus a name
 * that must be non-blank to save.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class Organization : Processable
    {
        [DataMember]
        public string Name { get; set; }

        public override IList<string> ValidateBeforeSave()
        {
            var errors = base.ValidateBeforeSave();
            if (string.IsNullOrWhiteSpace(Name))
            {
                errors.Add("Name is empty");
            }
            return errors;
        }
    }
}
