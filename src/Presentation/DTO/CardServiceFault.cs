/*
 * Fault detail that names the service and operation that failed, with the error message and the
 * stack trace.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    [DataContract]
    public class CardServiceFault
    {
        /// <summary>
        /// There is no parameterless constructor, so callers must pass all four strings, though any
        /// of them may still be null.
        /// </summary>
        public CardServiceFault(string service, string operation, string errorMessage, string stackTrace)
        {
            Service = service;
            Operation = operation;
            ErrorMessage = errorMessage;
            StackTrace = stackTrace;
        }

        [DataMember]
        public string Service { get; set; }

        [DataMember]
        public string Operation { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public string StackTrace { get; set; }
    }
}
