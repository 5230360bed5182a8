/*
 * Settings for creating a batch of accessors in one group: how many to create, activation and
 * lifetime options, and how card numbers and tracks are built from a constant part and a numeric
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class GroupAccessorsCreationConfig
    {
        [DataMember]
        public Guid GroupId { get; set; }

        [DataMember]
        public int NumberOfAccessors { get; set; }

        [DataMember]
        public bool Activate { get; set; }

        [DataMember]
        public DateTime? ActivationDate { get; set; }

        [DataMember]
        public int? TimeToLive { get; set; }

        [DataMember]
        public bool UseParentValidators { get; set; }

        [DataMember]
        public string VarPartTemplate { get; set; }

        [DataMember]
        public string ConstantNumberPart { get; set; }

        /// <summary>
        /// The number and the track each have their own start, step and length fields, so the two
        /// sequences can be set up independently.
        /// </summary>
        [DataMember]
        public long VarNumberPartStart { get; set; }

        [DataMember]
        public long VarNumberPartStep { get; set; }

        [DataMember]
        public int VarNumberPartLength { get; set; }

        [DataMember]
        public string ConstantTrackPart { get; set; }

        [DataMember]
        public long VarTrackPartStart { get; set; }

        [DataMember]
        public long VarTrackPartStep { get; set; }

        [DataMember]
        public int VarTrackPartLength { get; set; }
    }
}
