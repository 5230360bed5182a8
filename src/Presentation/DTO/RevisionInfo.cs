/*
 * Carries a revision number paired with a data part number as a serializable contract, and renders
 * them as "Revision.DataPartNumber" text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class RevisionInfo
    {
        [DataMember]
        public long Revision { get; set; }

        [DataMember]
        public long DataPartNumber { get; set; }

        public override string ToString()
        {
            // For example, Revision 42 and DataPartNumber 3 give "42.3".
            return string.Format("{0}.{1}", Revision, DataPartNumber);
        }
    }
}
