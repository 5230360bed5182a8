/*
 * Bulk-imports cards inside one transaction run by the entities manager. The filter chosen in the
 * constructor runs first. InitObjectsToImport then turns each remaining row into an unsaved card
 * and records its counter values by card Id, and ValidateGroupNames aborts if any named group is
 * missing. AddCards then saves each group's cards with accounts and counters from the group's
 * active template, and a callback sets each card's counter values. The returned count is the
 * number of cards passed to AddCards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Brarovo.Card.Domain;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Presentation.DTO;
using AccessorGroup = Brarovo.Card.Domain.BO.AccessorGroup;
using CardAccessor = Brarovo.Card.Domain.BO.CardAccessor;
using Client = Brarovo.Card.Domain.BO.Client;

namespace Brarovo.Card.Presentation.Controller
{
    /// <summary>
    /// Import of cards considering of existing clients, counters, accessor groups and organizations.
    /// </summary>
    public class CardsImporter : AbstractCardsImporter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CardsImporter));

        /// <summary>
        /// Filter of cards using an existing objects as parameters.
        /// </summary>
        protected Func<EntitiesManager, IEnumerable<CardImportInfo>, IEnumerable<CardImportInfo>> cardsFilter;

        /// <summary>
        /// The filter is picked once here; any FilterType other than FILTER_CLIENT_IDENTIFIER
        /// yields null, and then every row is imported.
        /// </summary>
        public CardsImporter(ICollection<CardImportInfo> cards, EntitiesManager entitiesManager, FilterType filterType)
            : base(cards, entitiesManager)
        {
            cardsFilter = GetFilter(filterType);
        }

        /// <summary>
        /// Performs import.
        /// </summary>
        /// <returns>Number of imported cards.</returns>
        public int Import()
        {
            // Incremented inside the transacted lambda and returned only after RunTransacted has
            // finished.
            var cardsImported = 0;
            entitiesManager.RunTransacted(() =>
                {
                    // Keyed by the new card's Id so the callback can find each card's values after
                    // the card is saved.
                    var counterValues = new Dictionary<Guid, IDictionary<string, string>>();
                    // Filtering happens before any card is created. For example, with
                    // FILTER_CLIENT_IDENTIFIER, rows whose client codes are A (already stored) and
                    // B (new), plus a row with no client, leave only the B row.
                    var cardsByGroup = InitObjectsToImport(
                            cardsFilter == null ? cards : cardsFilter(entitiesManager, cards),
                            counterValues);

                    IAccessorGroupRepository groupsRepository = (IAccessorGroupRepository)entitiesManager.GetRepository<AccessorGroup>();
                    // ToDictionary throws ArgumentException if two returned groups share a Name.
                    var groups = groupsRepository.GetByNames(cardsByGroup.Keys)
                        .ToDictionary(group => group.Name);

                    // Counter types are looked up from the whole cards list, not only the rows
                    // that passed the filter.
                    var counterTypeByName = GetCounterTypesByNames(cards);

                    // Runs after every card has been registered with the entities manager but
                    // before AddCards saves any of them; a missing name throws
                    // BusinessProcessException inside RunTransacted.
                    ValidateGroupNames(cardsByGroup, groups);
                    // Relies on each card already having the Id under which InitObjectsToImport
                    // stored its values.
                    Action<CardAccessor> setCounterValues = accessor => SetCounterValues(counterValues[accessor.Id], accessor, counterTypeByName);

                    foreach (var groupName in cardsByGroup.Keys)
                    {
                        List<CardAccessor> accessors = cardsByGroup[groupName];
                        AddCards(
                            entitiesManager, groups[groupName].Id, accessors,
                            new Action<CardAccessor>[] {setCounterValues});
                        cardsImported += accessors == null ? 0 : accessors.Count;
                    }
                });
            return cardsImported;
        }

        /// <summary>
        /// Matches names as dictionary keys, which is case-sensitive here, so "Gold" does not match
        /// a stored "gold". The exception carries one Russian and one English message.
        /// </summary>
        private static void ValidateGroupNames(IDictionary<string, List<CardAccessor>> cardsByGroup, IDictionary<string, AccessorGroup> groups)
        {
            foreach (var groupName in cardsByGroup.Keys)
            {
                if (!groups.ContainsKey(groupName))
                {
                    throw new BusinessProcessException("Не найден тип карт с именем " + groupName, "AccessorGroup with Name " + groupName + " not found");
                }
            }
        }

        /// <summary>
        /// Organizations and clients for all rows are fetched once before the loop, not per card.
        /// When the input is the filter's deferred query, each of the three enumerations reruns its
        /// where clause against the same set of existing codes.
        /// </summary>
        private Dictionary<string, List<CardAccessor>> InitObjectsToImport(IEnumerable<CardImportInfo> cardsToConvert,
            IDictionary<Guid, IDictionary<string, string>> counterValues)
        {
            var cardsByGroup = new Dictionary<string, List<CardAccessor>>();
            var organizationsByNames = GetAllOrganizationsByNames(cardsToConvert);
            var clientsByCodes = GetAllClientsByCodes(cardsToConvert);

            foreach (var cardInfo in cardsToConvert)
            {
                if (Log.IsInfoEnabled)
                {
                    Log.Info("Processing CardImportInfo: " + cardInfo);
                }
                var card = CreateNotSavedCard(cardInfo, organizationsByNames, clientsByCodes);
                entitiesManager.AddEntity(card);

                if (!cardsByGroup.ContainsKey(cardInfo.GroupName))
                {
                    cardsByGroup.Add(cardInfo.GroupName, new List<CardAccessor>());
                }
                cardsByGroup[cardInfo.GroupName].Add(card);
                // Dictionary.Add throws if two cards end up with the same Id.
                counterValues.Add(card.Id, cardInfo.CounterValues);
            }

            return cardsByGroup;
        }

        /// <summary>
        /// Adds counters and accounts from template of group and runs all routine actions.
        /// </summary>
        /// <param name="em">Entities manager to use.</param>
        /// <param name="groupId">ID of group whose template will be used.</param>
        /// <param name="accessors">List of accessors to add.</param>
        /// <param name="actions">List of actions to run after an account and counters of accessor are created.</param>
        public static void AddCards(EntitiesManager em, Guid groupId, ICollection<CardAccessor> accessors,
            IList<Action<CardAccessor>> actions)
        {
            // The group is loaded once, but GetActiveTemplate is called for every card. With no
            // active template, the card is saved without template accounts or counters.
            var group = em.GetById<AccessorGroup>(groupId);
            foreach (var accessor in accessors)
            {
                var template = group.GetActiveTemplate();
                if (template != null)
                {
                    accessor.AddAccountsFromTemplate(template);
                    accessor.AddCountersFromTemplate(template);
                }

                accessor.Group = group;
                // The actions run after this save, so each one sees a card that already has its
                // Group and template items.
                accessor.SaveOrUpdate();

                // A null or empty action list is allowed; the cards are then only saved.
                if (actions != null && actions.Count > 0)
                {
                    foreach (var act in actions)
                    {
                        act(accessor);
                    }
                }
            }
        }

        #region Filters

        private static Func<EntitiesManager, IEnumerable<CardImportInfo>, IEnumerable<CardImportInfo>> GetFilter(FilterType filterType)
        {
            switch (filterType)
            {
                case FilterType.FILTER_CLIENT_IDENTIFIER:
                    return GetClientCodesFilter();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Loads all existing client codes once, when the filter is invoked, and then returns a
        /// deferred query. Rows without a client are dropped as well as rows whose code is already
        /// stored.
        /// </summary>
        private static Func<EntitiesManager, IEnumerable<CardImportInfo>, IEnumerable<CardImportInfo>> GetClientCodesFilter()
        {
            return (manager, cardsInfo) =>
                {
                    var clientsRepository = (IClientRepository)manager.GetRepository<Client>();
                    var existingCodes = clientsRepository.GetClientCodes();

                    var filtered = from card in cardsInfo
                                   where card.Client != null && !existingCodes.Contains(card.Client.Code)
                                   select card;

                    return filtered;
                };
        }

        #endregion
    }
}
