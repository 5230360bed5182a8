/*
 * Defines the application exception for card-service errors. The standard constructors let it be
 * raised empty, with a message, or wrapping a cause, and the serialization constructor and
 * GetObjectData override let it be rebuilt after serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Brarovo.Card.Presentation
{
    [Serializable]
    public class CardServiceException : ApplicationException
    {
        public CardServiceException()
        {
        }

        public CardServiceException(string message)
            : base(message)
        {
        }

        public CardServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CardServiceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
