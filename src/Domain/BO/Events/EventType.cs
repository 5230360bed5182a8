/*
 * A closed set of event types. The private constructor allows only the static instances, and each
 * one pairs the code stored in Event.TypeCode with a display name.
 */
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO.Events
{
    /// <summary>The fixed list of event types.</summary>
    public class EventType
    {
        public static readonly EventType AuthorizationSuccess = new EventType(1, "Успешная авторизация");

        public static readonly EventType AuthorizationFailure = new EventType(2, "Ошибка авторизации");

        private EventType(int code, string name)
        {
            Code = code;
            Name = name;
        }

        public int Code { get; private set; }

        public string Name { get; private set; }

        public static IList<EventType> GetAll()
        {
            // Builds a new list on each call, so a caller can change it without touching the
            // static instances.
            return new List<EventType> { AuthorizationSuccess, AuthorizationFailure };
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
