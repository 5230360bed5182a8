/*
 * Updates stored cards from a batch of imported card descriptions, all inside one transaction. The
 * constructor picks a matching function by association strategy: client code, card external id or
 * card number. Each matching function rejects a batch that repeats its key, loads the stored cards
 * that carry those keys, and pairs each import entry with the card it will overwrite. UpdateCards
 * then preloads the organizations, clients and counter types the batch refers to. For every
 * matched pair it fills the card, its counter values and its owner, and saves them; import entries
 * that match no stored card are left alone.
 */
using System;
using System.Collections.Generic;
using log4net;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Presentation.DTO;
using CardAccessor = Brarovo.Card.Domain.BO.CardAccessor;
using Client = Brarovo.Card.Domain.BO.Client;
using CounterType = Brarovo.Card.Domain.BO.CounterType;
using Organization = Brarovo.Card.Domain.BO.Organization;

namespace Brarovo.Card.Presentation.Controller {
  internal class CardsUpdater : AbstractCardsImporter {
    private static readonly ILog Log = LogManager.GetLogger(typeof(CardsUpdater));

    /// <summary>
    /// Chosen once in the constructor from the strategy value; given the manager and the batch, it
    /// returns the import entry to stored card pairs that UpdateCards processes.
    /// </summary>
    protected readonly Func<EntitiesManager, ICollection<CardImportInfo>,
                            IDictionary<CardImportInfo, CardAccessor>> associationStrategy;

    protected readonly AssociationStrategy strategy;

    public CardsUpdater(ICollection<CardImportInfo> cards, EntitiesManager entitiesManager,
                        AssociationStrategy strategy) : base(cards, entitiesManager) {
      associationStrategy = GetStrategy(strategy);
      this.strategy = strategy;
    }

    public void UpdateCards() {
      // Matching, lookups and saves all run in the same RunTransacted call, so a duplicate-key
      // BusinessProcessException from the matching function is thrown before any card is saved.
      entitiesManager.RunTransacted(() => {
        IDictionary<CardImportInfo, CardAccessor> cardsToUpdate =
          associationStrategy(entitiesManager, cards);

        // These lookups are built once from the whole batch, including entries that matched no
        // card, so UpdateCard can resolve references by key without a query per card.
        IDictionary<String, Organization> orgsByNames = GetAllOrganizationsByNames(cards);
        IDictionary<String, Client> clientsByCodes = GetAllClientsByCodes(cards);
        Dictionary<String, CounterType> counterTypeByName = GetCounterTypesByNames(cards);

        foreach (KeyValuePair<CardImportInfo, CardAccessor> p in cardsToUpdate) {
          CardAccessor card = p.Value;
          CardImportInfo info = p.Key;
          if (Log.IsInfoEnabled) {
            Log.Info("Processing card " + info);
          }
          UpdateCard(card, info, counterTypeByName, orgsByNames, clientsByCodes);
        }
      });
    }

    private static Func<EntitiesManager, ICollection<CardImportInfo>,
      IDictionary<CardImportInfo, CardAccessor>> GetStrategy(AssociationStrategy strategy) {
      switch (strategy) {
        case AssociationStrategy.CLIENT_CODE:
          return GetClientCodesAssociationStrategy();
        case AssociationStrategy.CARD_EXTERNAL_ID:
          return GetCardsExternalIdAssociationStrategy();
        case AssociationStrategy.CARD_NUMBER:
          return GetCardsNumberAssociationStrategy();
        // Any strategy value not listed above falls back to client-code matching.
        default:
          return GetClientCodesAssociationStrategy();
      }
    }

    private static Func<EntitiesManager, ICollection<CardImportInfo>,
      IDictionary<CardImportInfo, CardAccessor>> GetClientCodesAssociationStrategy() {
      return (manager, cards) => {
        Dictionary<CardImportInfo, CardAccessor> toUpdate =
          new Dictionary<CardImportInfo, CardAccessor>();

        var clientsByCodes = new Dictionary<String, CardImportInfo>();
        foreach (CardImportInfo info in cards) {
          // Entries without a client or a client code are skipped, so under this strategy they can
          // never be matched and are not updated.
          if (info.Client != null && info.Client.Code != null) {
            // Two entries with the same client code make the batch ambiguous, so the whole update
            // is refused instead of picking one.
            if (clientsByCodes.ContainsKey(info.Client.Code)) {
              throw new BusinessProcessException(
                  "Client with code " + info.Client.Code + " already processed",
                  "В пакете обновления обнаружено два клиента с одним и тем же кодом: " + info.Client.Code);
            }
            clientsByCodes.Add(info.Client.Code, info);
          }
        }

        ICardAccessorRepository repository = (ICardAccessorRepository)manager.GetRepository<CardAccessor>();
        IList<CardAccessor> cardsByClientCodes = repository.GetCardsByClientCodes(clientsByCodes.Keys);
        foreach (CardAccessor card in cardsByClientCodes) {
          String code = card.Owner.Code;
          // A client may own several cards, but each import entry takes only the first card
          // returned for its code. For example, if client A owns cards 1 and 2 in repository
          // order, only card 1 is updated.
          if (clientsByCodes.ContainsKey(code) && !toUpdate.ContainsKey(clientsByCodes[code])) {
            toUpdate.Add(clientsByCodes[code], card);
          }
        }
        return toUpdate;
      };
    }

    private static Func<EntitiesManager, ICollection<CardImportInfo>,
      IDictionary<CardImportInfo, CardAccessor>> GetCardsExternalIdAssociationStrategy() {
      return (manager, cards) => {
        Dictionary<CardImportInfo, CardAccessor> toUpdate =
          new Dictionary<CardImportInfo, CardAccessor>();

        var cardsExternalIdDict = new Dictionary<String, CardImportInfo>();
        foreach (CardImportInfo info in cards) {
          // Unlike the client-code strategy, every entry takes part here and must carry an
          // external id that is unique within the batch.
          if (cardsExternalIdDict.ContainsKey(info.ExternalId)) {
            throw new BusinessProcessException(
                "Card with externalId " + info.ExternalId + " already processed",
                "В пакете обновления обнаружено две карты с одним и тем же треком: " + info.ExternalId);
          }
          cardsExternalIdDict.Add(info.ExternalId, info);
        }

        IRepository<CardAccessor> repository = manager.GetRepository<CardAccessor>();
        HashSet<CardAccessor> cardsByProperties = repository.GetAllByPropertiesList("ExternalId",
          cardsExternalIdDict.Keys);
        foreach (CardAccessor card in cardsByProperties) {
          String externalId = card.ExternalId;
          if (cardsExternalIdDict.ContainsKey(externalId)) {
            // Plain Add is used, so if two stored cards share one external id, the second Add
            // throws and the transaction is left by that exception.
            toUpdate.Add(cardsExternalIdDict[externalId], card);
          }
        }
        
        return toUpdate;
      };
    }

    private static Func<EntitiesManager, ICollection<CardImportInfo>,
      IDictionary<CardImportInfo, CardAccessor>> GetCardsNumberAssociationStrategy() {
      return (manager, cards) => {
        Dictionary<CardImportInfo, CardAccessor> toUpdate =
          new Dictionary<CardImportInfo, CardAccessor>();

        var cardsNumberDict = new Dictionary<String, CardImportInfo>();
        foreach (CardImportInfo info in cards) {
          // Every entry must carry a card number that is unique within the batch, or the whole
          // update is refused.
          if (cardsNumberDict.ContainsKey(info.Number)) {
            throw new BusinessProcessException(
                "Card with number " + info.Number + " already processed",
                "В пакете обновления обнаружено две карты с одним и тем же номером: " + info.Number);
          }
          cardsNumberDict.Add(info.Number, info);
        }

        IRepository<CardAccessor> repository = manager.GetRepository<CardAccessor>();
        HashSet<CardAccessor> cardsByProperties = repository.GetAllByPropertiesList("Number",
          cardsNumberDict.Keys);
        foreach (CardAccessor card in cardsByProperties) {
          String number = card.Number;
          if (cardsNumberDict.ContainsKey(number)) {
            // As with external ids, two stored cards with the same number would make this Add
            // throw.
            toUpdate.Add(cardsNumberDict[number], card);
          }
        }

        return toUpdate;
      };
    }

    private void UpdateCard(CardAccessor card, CardImportInfo info,
                            IDictionary<String, CounterType> counterTypeByName,
                            IDictionary<String, Organization> orgsByNames,
                            IDictionary<String, Client> clientsByCodes) {
      // Card fields are filled first, then counter values resolved through the preloaded counter
      // types, and only then the owner.
      FillCard(card, info);
      SetCounterValues(info.CounterValues, card, counterTypeByName);
      // The client is looked up by code in the preloaded map or created, then overwritten with the
      // imported client data and assigned as owner.
      if (info.Client != null) {
        //Not exception, because of edge updates strategy
        card.Owner = FillClient(GetOrCreateClient(info.Client, orgsByNames, clientsByCodes), info.Client);
        // The organization comes from the owner after FillClient, and is saved before the owner,
        // which is saved before the card, so each referenced entity is persisted before the one
        // that refers to it.
        Organization org = card.Owner.Organization;
        if (org != null) {
          FillOrganization(org, info.Client.Organization);
          entitiesManager.SaveOrUpdate(org);
        }
        entitiesManager.SaveOrUpdate(card.Owner);
      } else {
        // An entry without a client detaches the card from any previous owner rather than keeping
        // it.
        card.Owner = null;
      }
      entitiesManager.SaveOrUpdate(card);
    }
  }
}
