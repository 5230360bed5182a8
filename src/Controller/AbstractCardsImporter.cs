/*
 * Turns imported card DTOs into unsaved domain entities. Derived importers first load existing
 * organizations, clients and counter types in bulk for a batch of import rows. They then build
 * each card with CreateNotSavedCard, which resolves or creates the owner client and its
 * organization through the shared lookup dictionaries. Newly created clients and organizations are
 * registered with the entities manager and written back into those dictionaries, so later rows in
 * the same batch reuse them. Counter values are applied separately through SetCounterValues, to an
 * Accountable and each of its accounts, once the counter types have been looked up by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Presentation.DTO;
using ActivityStatus = Brarovo.Card.Domain.BO.ActivityStatus;
using IntervalType = Brarovo.Card.Domain.BO.IntervalType;
using Account = Brarovo.Card.Domain.BO.Account;
using CardAccessor = Brarovo.Card.Domain.BO.CardAccessor;
using Client = Brarovo.Card.Domain.BO.Client;
using CounterType = Brarovo.Card.Domain.BO.CounterType;
using Organization = Brarovo.Card.Domain.BO.Organization;

namespace Brarovo.Card.Presentation.Controller
{
    public abstract class AbstractCardsImporter
    {
        protected readonly ICollection<CardImportInfo> cards;
        protected readonly EntitiesManager entitiesManager;

        protected AbstractCardsImporter(ICollection<CardImportInfo> cards, EntitiesManager entitiesManager)
        {
            this.cards = cards;
            this.entitiesManager = entitiesManager;
        }

        protected IDictionary<string, Organization> GetAllOrganizationsByNames(IEnumerable<CardImportInfo> cardsToCheck)
        {
            // Rows with no client, organization or organization name are skipped, and repeated
            // names are not removed before the repository query.
            List<string> orgNames = cardsToCheck
                .Where(card => card.Client != null && card.Client.Organization != null && card.Client.Organization.Name != null)
                .Select(card => card.Client.Organization.Name)
                .ToList();

            // ToDictionary throws ArgumentException if the repository returns two organizations
            // with the same name, so names are treated as unique.
            return entitiesManager.GetRepository<Organization>()
                .GetAllByPropertiesList("Name", orgNames)
                .ToDictionary(org => org.Name);
        }

        protected IDictionary<string, Client> GetAllClientsByCodes(IEnumerable<CardImportInfo> cardsToCheck)
        {
            List<string> clientCodes = cardsToCheck
                .Where(card => card.Client != null && card.Client.Code != null)
                .Select(card => card.Client.Code)
                .ToList();

            // Keyed by Code. A duplicate code among the returned clients would make ToDictionary
            // throw.
            return entitiesManager.GetRepository<Client>()
                .GetAllByPropertiesList("Code", clientCodes)
                .ToDictionary(cl => cl.Code);
        }

        protected CardAccessor CreateNotSavedCard(CardImportInfo info, IDictionary<string, Organization> orgsByNames, IDictionary<string, Client> clientsByCodes)
        {
            // Only this card gets a creation time, using local time. The card itself is not passed
            // to AddEntity here, unlike new clients and organizations. Owner stays at its default
            // when the row has no client.
            CardAccessor card = FillCard(new CardAccessor(), info);
            card.CreationDate = DateTime.Now;
            if (info.Client != null)
            {
                card.Owner = GetOrCreateClient(info.Client, orgsByNames, clientsByCodes);
            }
            return card;
        }

        /// <summary>
        /// Any status value not listed falls back to ACTIVE rather than failing, unlike
        /// ConvertNotificationPeriod, which throws.
        /// </summary>
        public static ActivityStatus ConvertActivityStatus(DTO.ActivityStatus status)
        {
            switch (status)
            {
                case DTO.ActivityStatus.ACTIVE:
                    return ActivityStatus.ACTIVE;
                case DTO.ActivityStatus.SUSPENDED:
                    return ActivityStatus.SUSPENDED;
                case DTO.ActivityStatus.NEW:
                    return ActivityStatus.NEW;
                default:
                    return ActivityStatus.ACTIVE;
            }
        }

        protected Client GetOrCreateClient(ClientImportInfo info, IDictionary<string, Organization> orgsByNames, IDictionary<string, Client> clientsByCodes)
        {
            Client client;
            // A client without a code is never matched, so each such row creates a new client even
            // if another row has identical data.
            if (info.Code != null && clientsByCodes.ContainsKey(info.Code))
            {
                // An existing client is reused as found: its name, email and periods are not
                // overwritten from the import, and only its organization is reassigned below.
                client = clientsByCodes[info.Code];
            }
            else
            {
                client = FillClient(new Client(), info);
                // Caching the new client by code lets later rows reuse it. For example, two rows
                // with code "C1" that are not in the database produce one client: the first
                // creates it, and the second finds it here.
                entitiesManager.AddEntity(client);
                if (client.Code != null)
                {
                    clientsByCodes[client.Code] = client;
                }
            }
            // The organization is reassigned even for an existing client, so a row without an
            // organization clears it in the else branch.
            if (info.Organization != null)
            {
                if (info.Organization.Name != null && orgsByNames.ContainsKey(info.Organization.Name))
                {
                    client.Organization = orgsByNames[info.Organization.Name];
                }
                else
                {
                    // Same create, register and cache pattern as for clients, keyed by name.
                    // Organizations without a name are created anew every time.
                    Organization organization = FillOrganization(new Organization(), info.Organization);
                    entitiesManager.AddEntity(organization);
                    client.Organization = organization;

                    if (organization.Name != null)
                    {
                        orgsByNames[client.Organization.Name] = client.Organization;
                    }
                }
            }
            else
            {
                client.Organization = null;
            }
            return client;
        }

        protected CardAccessor FillCard(CardAccessor card, CardImportInfo info)
        {
            card.ExternalId = info.ExternalId;
            card.Number = info.Number;
            card.ActivationDate = info.ActivationDate;
            card.DeactivationDate = info.DeactivationDate;
            card.Activity = ConvertActivityStatus(info.Status);
            return card;
        }

        protected Client FillClient(Client client, ClientImportInfo info)
        {
            client.Name = info.Name;
            client.Code = info.Code;
            client.EMail = info.Email;
            client.NotificationPeriods = ConvertNotificationPeriods(info.NotificationPeriods);
            return client;
        }

        protected Organization FillOrganization(Organization organization, OrganizationImportInfo info)
        {
            organization.Name = info.Name;
            organization.ExternalId = info.ExternalId;
            return organization;
        }

        public static IList<IntervalType> ConvertNotificationPeriods(IEnumerable<DTO.IntervalType> periods)
        {
            // Null passes through as null rather than becoming an empty list.
            if (periods == null)
                return null;

            // A single unknown period throws from ConvertNotificationPeriod, so the whole list
            // fails to convert.
            return periods.Select(ConvertNotificationPeriod).ToList();
        }

        public static IntervalType ConvertNotificationPeriod(DTO.IntervalType period)
        {
            switch (period)
            {
                case DTO.IntervalType.Day:
                    return IntervalType.Day;
                case DTO.IntervalType.Month:
                    return IntervalType.Month;
                case DTO.IntervalType.Week:
                    return IntervalType.Week;
                case DTO.IntervalType.Year:
                    return IntervalType.Year;
                default:
                    throw new ArgumentException("Unknown period type " + period);
            }
        }

        /// <summary>
        /// Устанавливает значения счётчиков.
        /// </summary>
        /// <param name="values">Значения счётчиков. Ключ — имя счётчика, значение — его новое значение.</param>
        /// <param name="card">Карта клиента, для которой будут установлены значения счётчиков.</param>
        /// <param name="counterTypeByName">Типы счётчиков, между названиями которых (ключ) и этими типами будет выполнено соответствие.</param>
        /// <exception cref="ArgumentException">Для указанного счётчика установлен неподходящий тип значения.</exception>
        protected void SetCounterValues(
            IDictionary<string, string> values,
            Accountable card,
            IDictionary<string, CounterType> counterTypeByName
        )
        {
            // With no values, neither the card nor its accounts change.
            if (values == null)
                return;

            // The same name-to-value map is applied to the card first and then to each account, so
            // one counter name can set values at both levels when both have counters of that type.
            SetCounterValuesForCountable<Accountable, AccountableCounter>(card, values, counterTypeByName);
            if (card.Accounts != null)
            {
                foreach (Account account in card.Accounts)
                {
                    SetCounterValuesForCountable<Account, AccountCounter>(account, values, counterTypeByName);
                }
            }
        }

        protected void SetCounterValuesForCountable<T, TCounter>(
            T countable,
            IDictionary<string, string> values,
            IDictionary<string, CounterType> counterTypes
        )
            where T : ICountable<TCounter>
            where TCounter : AbstractCounter
        {
            foreach (KeyValuePair<string, string> pair in values)
            {
                // Names with no known counter type, or whose type has no counter on this
                // countable, are skipped silently.
                if (counterTypes.ContainsKey(pair.Key) && CountersUtil.HasCountersWithType(countable, counterTypes[pair.Key]))
                {
                    CounterType counterType = counterTypes[pair.Key];

                    if (counterType.IsTextValue)
                    {
                        CountersUtil.SetStringCounterValueByType(counterType, countable, pair.Value);
                    }
                    else
                    {
                        // Decimal.Parse uses the current culture, so "1.5" and "1,5" are read
                        // according to it. Text that does not parse throws FormatException, and a
                        // null value throws ArgumentNullException.
                        CountersUtil.SetDecimalCounterValueByType(counterType, countable, Decimal.Parse(pair.Value));
                    }
                }
            }
        }

        protected Dictionary<string, CounterType> GetCounterTypesByNames(IEnumerable<CardImportInfo> cardsToCheck)
        {
            // The cast requires the CounterType repository to implement ICounterTypeRepository,
            // otherwise it throws InvalidCastException.
            var counterTypeRepository = (ICounterTypeRepository)entitiesManager.GetRepository<CounterType>();
            // The set removes names repeated across cards, so each name is requested once.
            var names = new HashSet<string>();

            foreach (var card in cardsToCheck)
            {
                if (card.CounterValues != null)
                {
                    foreach (string name in card.CounterValues.Keys)
                    {
                        names.Add(name);
                    }
                }
            }

            // Keyed by Name. A name the repository does not know is simply absent, and
            // SetCounterValuesForCountable then ignores it.
            return counterTypeRepository.GetByNames(names)
                .ToDictionary(counterType => counterType.Name);
        }
    }
}
