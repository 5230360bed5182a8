/*
 * Builds a small card world through the service's management calls, every name suffixed with a
 * fresh code so several instances can share one database. After each add, the entity is read back
 * by its unique name or external id to get its server-assigned id. Tests then issue cards from the
 * group, top them up and buy with them through the two services made here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Presentation;
using Brarovo.Card.Presentation.DTO;

namespace Brarovo.Card.Tests
{
    /// <summary>
    /// A small card world made through CardService's management jobs: an account type, a card type
    /// whose template gives that account, an organization, a top-up and a purchase service.
    /// </summary>
    public class TestData
    {
        public TestData(CardService service)
        {
            Service = service;
            // Eight upper-case hex characters that tell this instance's names, codes and tracks
            // apart from those of other instances in the same database.
            Code = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
            service.AddAccountType(new AccountType { Name = "Бонусы " + Code, Code = "B" + Code });
            AccountType = service.GetAccountTypes().Single(t => t.Code == "B" + Code);
            // The group's single active template gives every card it issues an account of this
            // data's account type.
            service.AddAccessorGroup(new AccessorGroup
                                     {
                                         Name = "Gold " + Code,
                                         Templates = new List<AccessorGroupTemplate>
                                                     {
                                                         new AccessorGroupTemplate { IsActive = true, AccountTypeIds = new List<Guid> { AccountType.Id } }
                                                     }
                                     });
            Group = service.GetAccessorGroups().Single(g => g.Name == "Gold " + Code);
            service.AddOrganization(new Organization { Name = "Shop " + Code, ExternalId = "SHOP" + Code });
            Organization = service.GetOrganizations().Single(o => o.ExternalId == "SHOP" + Code);
            // Coefficient -1 turns the top-up into a credit to the card, while the purchase's
            // coefficient 1 takes the value from it; both are financial.
            TopUp = AddService("TOPUP" + Code, -1, true);
            Purchase = AddService("BUY" + Code, 1, true);
        }

        /// <summary>
        /// Number of cards issued so far, used as the starting value of the variable track and
        /// number parts of the next batch.
        /// </summary>
        private int cards;

        public CardService Service { get; private set; }

        public string Code { get; private set; }

        public AccountType AccountType { get; private set; }

        public AccessorGroup Group { get; private set; }

        public Organization Organization { get; private set; }

        public Service TopUp { get; private set; }

        public Service Purchase { get; private set; }

        /// <summary>A service whose strategy moves coefficient (x value when financial) from the card to the organization.</summary>
        public Service AddService(string externalId, decimal coefficient, bool financial, params Guid[] additional)
        {
            // One active strategy on this data's account type, and the additional service ids
            // passed through as given.
            Service.AddService(new Service
                               {
                                   Name = "Operation " + externalId,
                                   ExternalId = externalId,
                                   Strategies = new List<Strategy>
                                                {
                                                    new Strategy { AccountTypeId = AccountType.Id, Coefficient = coefficient, IsFinancial = financial, IsActive = true }
                                                },
                                   AdditionalServiceIds = additional.ToList()
                               });
            // Reads the service back by its external id to get the id the server assigned.
            return Service.GetServices().Single(s => s.ExternalId == externalId);
        }

        /// <summary>Cards made from the card type's template, tracks T{code}{n}, numbers N{code}{n}.</summary>
        public IList<CardAccessor> AddCards(int count, bool activate = true)
        {
            // Reserves the next count values, so successive batches continue the sequence instead
            // of repeating tracks.
            int start = cards;
            cards += count;
            Service.GroupAddAccessors(new GroupAccessorsCreationConfig
                                      {
                                          GroupId = Group.Id,
                                          NumberOfAccessors = count,
                                          Activate = activate,
                                          ConstantTrackPart = "T" + Code + "*",
                                          ConstantNumberPart = "N" + Code + "*",
                                          VarTrackPartLength = 3,
                                          VarNumberPartLength = 3,
                                          VarTrackPartStart = start,
                                          VarNumberPartStart = start,
                                          VarTrackPartStep = 1,
                                          VarNumberPartStep = 1
                                      });
            // Lists this instance's cards in external id order and skips the ones made by earlier
            // calls, which works only if new tracks sort after older ones.
            return Service.GetAllCardAccessorsLight().Where(c => c.ExternalId.StartsWith("T" + Code)).OrderBy(c => c.ExternalId).Skip(start).ToList();
        }

        /// <summary>One active card with the given balance on its account.</summary>
        public CardAccessor AddCard(decimal balance)
        {
            var card = AddCards(1).Single();
            // A zero balance skips the top-up, so no request is made for that card.
            if (balance != 0)
            {
                Service.Execute(Guid.NewGuid(), card.ExternalId, Organization.ExternalId, TopUp.ExternalId, balance);
            }
            return card;
        }

        public decimal Balance(string track)
        {
            // Balance of the card's account of this data's account type; Single fails if the card
            // has none or more than one.
            return Service.GetAccessor(track).Accounts.Single(a => a.TypeId == AccountType.Id).Value;
        }
    }
}
