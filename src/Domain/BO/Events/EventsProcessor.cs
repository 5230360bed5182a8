/*
 * Turns authorization outcomes into Event records. Each public method formats a text from what it
 * was given, then Fire stamps the time, type code and optional organization and accessor ids
 * before saving.
 */
using System;
using log4net;

namespace Brarovo.Card.Domain.BO.Events
{
    /// <summary>
    /// Saves events, each in its own transaction, so that an event survives the rollback of the caller's
    /// transaction (a failed authorization). A failure to save an event is logged, never thrown.
    /// </summary>
    public class EventsProcessor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EventsProcessor));

        public void FireAuthorizationSuccess(Organization organization, Accessor accessor)
        {
            // A null accessor or organization puts an empty string in the text, and Fire then
            // stores a null id.
            string text = string.Format("Авторизация карты {0} в организации {1}.",
                                        accessor == null ? "" : accessor.ExternalId,
                                        organization == null ? "" : organization.ExternalId);
            Fire(EventType.AuthorizationSuccess, organization, accessor, text);
        }

        public void FireAuthorizationFailure(Organization organization, Accessor accessor, string providerId, string clientId)
        {
            // Uses the provider and client ids passed in rather than the entities, so the text
            // still names them when organization or accessor is null.
            string text = string.Format("Авторизация не пройдена: организация {0}, карта {1}.", providerId, clientId);
            Fire(EventType.AuthorizationFailure, organization, accessor, text);
        }

        private static void Fire(EventType type, Organization organization, Accessor accessor, string text)
        {
            // The date is local server time, taken before any save is tried.
            var @event = new Event
                {
                    Date = DateTime.Now,
                    TypeCode = type.Code,
                    Text = text,
                    OrganizationId = organization == null ? (Guid?)null : organization.Id,
                    AccessorId = accessor == null ? (Guid?)null : accessor.Id
                };
            // The event is built outside the try so that the warning below can print it.
            try
            {
                EntitiesManager manager = EntitiesManager.Current;
                // RunTransactedScoped wraps only this save, keeping the event apart from the
                // caller's work.
                manager.RunTransactedScoped(() => manager.SaveOrUpdate(@event));
            }
            catch (Exception e)
            {
                Log.Warn(string.Format("Cannot save event {0}.", @event), e);
            }
        }
    }
}
