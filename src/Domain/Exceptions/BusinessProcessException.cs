/*
 * Business-rule exception that carries a second text for the front end besides the logged message;
 * the front text defaults to the message.
 */
using System;

namespace Brarovo.Card.Domain.Exceptions
{
    [Serializable]
    public class BusinessProcessException : Exception
    {
        private readonly string frontMessage;

        /// <summary>
        /// Passes the message through as the front message too.
        /// </summary>
        public BusinessProcessException(string message)
            : this(message, message)
        {
        }

        public BusinessProcessException(string message, string frontMessage)
            : base(message)
        {
            this.frontMessage = frontMessage;
        }

        public string GetCustomFrontMessage()
        {
            return frontMessage;
        }
    }
}
