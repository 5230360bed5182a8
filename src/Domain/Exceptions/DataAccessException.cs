/*
 * Data-access exception whose FrontMessage is always the message given to the constructor.
 */
using System;

namespace Brarovo.Card.Domain.Exceptions
{
    [Serializable]
    public class DataAccessException : Exception
    {
        public DataAccessException(string message)
            : base(message)
        {
            FrontMessage = message;
        }

        public string FrontMessage { get; private set; }
    }
}
