/*
 * Runs bulk card operations against the shared server's service and checks the results: making a
 * card type's cards from a numbering pattern, importing cards with their clients and
 * organizations, updating cards from import rows under each matching strategy, and running
 * services for a list of cards. Each test builds its rows through TestData and Row with data.Code
 * in every name, then picks its own cards out of the full card list by that code. The constructor
 * gives the card type's template a counter type, and the imported counter values and the
 * one-counter assertions rely on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Brarovo.Card.Presentation.DTO;
using Xunit;

namespace Brarovo.Card.Tests
{
    [Collection("server")]
    public class BulkCardTests
    {
        private readonly TestData data;

        public BulkCardTests(ServerFixture fixture)
        {
            data = new TestData(fixture.Service);
            // A counter type named "Level " plus the code; Row uses that name as the CounterValues
            // key, so import rows set this counter.
            data.Service.AddCounterType(new CounterType { Name = "Level " + data.Code, Code = "L" + data.Code });
            var counterType = data.Service.GetCounterTypes().Single(t => t.Code == "L" + data.Code);
            var group = data.Service.GetAccessorGroup(data.Group.Id);
            // Only the first template gets the counter type, and the whole group is written back;
            // cards made for the group are then expected to carry exactly one counter.
            group.Templates[0].CounterTypeIds = new List<Guid> { counterType.Id };
            data.Service.UpdateAccessorGroup(group);
        }

        [Fact]
        public void GroupCreationMakesCardsFromTheTemplateAndRunsTheServices()
        {
            // The * in each constant part is where the variable part goes. Tracks start at 5, step
            // by 2 and are padded to 3 digits, so the ten cards run 005, 007 … 023 (5 + 2 × 9).
            // The top-up of 7 runs for each new card, which is why every balance is 7.
            data.Service.GroupAddAccessors(new GroupAccessorsCreationConfig
                                           {
                                               GroupId = data.Group.Id, NumberOfAccessors = 10, Activate = true,
                                               ConstantTrackPart = "G" + data.Code + "-*", VarTrackPartStart = 5, VarTrackPartStep = 2, VarTrackPartLength = 3,
                                               ConstantNumberPart = "GN" + data.Code + "-*", VarNumberPartLength = 2, VarNumberPartStep = 1
                                           },
                                           new List<GroupServiceExecutionDescription>
                                           {
                                               new GroupServiceExecutionDescription { ServiceExternalId = data.TopUp.ExternalId, OrganizationExternalId = data.Organization.ExternalId, Value = 7 }
                                           });

            var cards = data.Service.GetAllCardAccessorsLight().Where(c => c.ExternalId.StartsWith("G" + data.Code)).OrderBy(c => c.ExternalId).ToList();
            Assert.Equal(10, cards.Count);
            Assert.Equal("G" + data.Code + "-005", cards[0].ExternalId);
            Assert.Equal("G" + data.Code + "-023", cards[9].ExternalId);
            Assert.All(cards, c => Assert.Equal(7, data.Balance(c.ExternalId)));
            Assert.All(cards, c => Assert.Single(c.Counters));
            // Start 99, step 1 and length 2 for two cards: the second value, 100, needs three
            // digits. The call is expected to fail, and the next line expects that not even the
            // first card was kept.
            Assert.ThrowsAny<Exception>(() => data.Service.GroupAddAccessors(new GroupAccessorsCreationConfig
                                                                           {
                                                                               GroupId = data.Group.Id, NumberOfAccessors = 2, ConstantTrackPart = "H" + data.Code + "*",
                                                                               VarTrackPartStart = 99, VarTrackPartLength = 2, VarTrackPartStep = 1
                                                                           }));
            Assert.DoesNotContain(data.Service.GetAllCardAccessorsLight(), c => c.ExternalId.StartsWith("H" + data.Code));
        }

        [Fact]
        public void ImportReusesClientsAndOrganizationsAndSetsCounters()
        {
            // An existing client with the code that I1 and I4 use, so those rows should be
            // attached to it instead of creating a client.
            data.Service.AddClient(new Client { Name = "Old", Code = "OLD" + data.Code });
            var rows = new List<CardImportInfo>
                       {
                           Row("I1", "OLD" + data.Code, "10"),
                           Row("I2", "NEW" + data.Code, "20"),
                           Row("I3", null, "30")
                       };

            // With FILTER_CLIENT_IDENTIFIER only I2 goes in and the call returns 1: I1's client
            // code already exists and I3 has no client, and neither card shows up below. The
            // default filter then imports both of its rows and returns 2.
            Assert.Equal(1, data.Service.ImportCards(rows, FilterType.FILTER_CLIENT_IDENTIFIER));
            Assert.Equal(2, data.Service.ImportCards(new List<CardImportInfo> { Row("I4", "OLD" + data.Code, "40"), Row("I5", null, "50") }, default(FilterType)));

            // Keys are the first two characters (I2, I4, I5), because every ExternalId is the
            // track followed by the code.
            var imported = data.Service.GetAllCardAccessorsLight().Where(c => c.ExternalId.StartsWith("I") && c.ExternalId.EndsWith(data.Code)).ToDictionary(c => c.ExternalId.Substring(0, 2));
            Assert.Equal(new[] { "I2", "I4", "I5" }, imported.Keys.OrderBy(k => k));
            Assert.Equal(20, imported["I2"].Counters.Single().Value);
            var oldClient = data.Service.GetClients().Single(c => c.Code == "OLD" + data.Code);
            // I4 is owned by the client added above, not by a new client with the same code.
            Assert.Equal(oldClient.Id, imported["I4"].OwnerId);
            // I2 and I4 name the same organization, and it is stored only once.
            Assert.Single(data.Service.GetOrganizations(), o => o.Name == "Org " + data.Code);
            var unnamed = Row("I8", null, "1");
            unnamed.Client = new ClientImportInfo { Name = "No code", Organization = new OrganizationImportInfo { ExternalId = "NONAME" + data.Code } };
            Assert.Equal(1, data.Service.ImportCards(new List<CardImportInfo> { unnamed }, default(FilterType)));
            var unknownGroup = Row("I6", null, "1");
            unknownGroup.GroupName = "No such type";
            // The batch fails on the unknown card type name, and I7, a valid row before it, is
            // expected to be left out as well.
            Assert.ThrowsAny<FaultException>(() => data.Service.ImportCards(new List<CardImportInfo> { Row("I7", null, "1"), unknownGroup }, default(FilterType)));
            Assert.DoesNotContain(data.Service.GetAllCardAccessorsLight(), c => c.ExternalId.StartsWith("I7" + data.Code));
        }

        [Fact]
        public void UpdateByImportMatchesByEachStrategyAndRefusesDuplicateKeys()
        {
            // Two cards owned by clients C1 and C2, with levels 1 and 2, to be found again by
            // client code, by track and by number.
            data.Service.ImportCards(new List<CardImportInfo> { Row("U1", "C1" + data.Code, "1"), Row("U2", "C2" + data.Code, "2") }, default(FilterType));

            // Found by its client code C1, so the row's new ExternalId U1X replaces U1 and the
            // level becomes 11.
            var byCode = Row("U1", "C1" + data.Code, "11");
            byCode.ExternalId = "U1X" + data.Code;
            data.Service.UpdateCardsByImportInfo(new List<CardImportInfo> { byCode }, AssociationStrategy.CLIENT_CODE);
            // Found by its ExternalId. This sets SUSPENDED and level 22, and the next update
            // overwrites both.
            var byTrack = Row("U2", "C2" + data.Code, "22");
            byTrack.Status = ActivityStatus.SUSPENDED;
            data.Service.UpdateCardsByImportInfo(new List<CardImportInfo> { byTrack }, AssociationStrategy.CARD_EXTERNAL_ID);
            // Row numbers are "N" plus the track, so this row finds the U2 card by its number,
            // renames it U2X and sets level 33 and the row's ACTIVE status.
            var byNumber = Row("U2", "C2" + data.Code, "33");
            byNumber.ExternalId = "U2X" + data.Code;
            data.Service.UpdateCardsByImportInfo(new List<CardImportInfo> { byNumber }, AssociationStrategy.CARD_NUMBER);

            var cards = data.Service.GetAllCardAccessorsLight().Where(c => c.ExternalId.StartsWith("U")).ToDictionary(c => c.ExternalId);
            Assert.Equal(11, cards["U1X" + data.Code].Counters.Single().Value);
            Assert.Equal(33, cards["U2X" + data.Code].Counters.Single().Value);
            Assert.Equal(ActivityStatus.ACTIVE, cards["U2X" + data.Code].Activity);
            // Two rows with the same client code in one batch are refused, and the check after it
            // expects the first row's 5 not to have been applied.
            Assert.ThrowsAny<FaultException>(() => data.Service.UpdateCardsByImportInfo(
                new List<CardImportInfo> { Row("U1", "C1" + data.Code, "5"), Row("U9", "C1" + data.Code, "6") }, AssociationStrategy.CLIENT_CODE));
            Assert.Equal(11, data.Service.GetAccessor("U1X" + data.Code).Counters.Single().Value);

            // U3 is a second card for client C1, yet a CLIENT_CODE update is still expected to
            // succeed. The refusal above is about duplicate rows, not about a client with several
            // cards.
            data.Service.ImportCards(new List<CardImportInfo> { Row("U3", "C1" + data.Code, "3") }, default(FilterType));
            data.Service.UpdateCardsByImportInfo(new List<CardImportInfo> { Row("U4", "C1" + data.Code, "44") }, AssociationStrategy.CLIENT_CODE);
            Assert.Equal(44, data.Service.GetAccessor("U4" + data.Code).Counters.Single().Value);
        }

        [Fact]
        public void ServicesRunForAGroupOfCards()
        {
            var cards = data.AddCards(3);

            // Every card gets the top-up of 50 and the purchase of 8, leaving 50 − 8 = 42.
            data.Service.ExecuteForGroup(cards.Select(c => c.ExternalId).ToList(), new List<GroupServiceExecutionDescription>
                                         {
                                             new GroupServiceExecutionDescription { ServiceExternalId = data.TopUp.ExternalId, OrganizationExternalId = data.Organization.ExternalId, Value = 50 },
                                             new GroupServiceExecutionDescription { ServiceExternalId = data.Purchase.ExternalId, OrganizationExternalId = data.Organization.ExternalId, Value = 8 }
                                         });

            Assert.All(cards, c => Assert.Equal(42, data.Balance(c.ExternalId)));
            // An empty card list with no services is refused with a fault.
            Assert.ThrowsAny<FaultException>(() => data.Service.ExecuteForGroup(new List<string>(), new List<GroupServiceExecutionDescription>()));
        }

        /// <summary>
        /// ExternalId is the track plus the code, and Number puts "N" in front of that. A null
        /// client code gives a row with no client. Otherwise every client shares the organization
        /// "ORG" plus the code. The level goes in as a string, keyed by the counter type's name.
        /// </summary>
        private CardImportInfo Row(string track, string clientCode, string level)
        {
            return new CardImportInfo
                   {
                       ExternalId = track + data.Code,
                       Number = "N" + track + data.Code,
                       GroupName = data.Group.Name,
                       Status = ActivityStatus.ACTIVE,
                       Client = clientCode == null ? null : new ClientImportInfo
                                                             {
                                                                 Name = "Client " + clientCode, Code = clientCode,
                                                                 Organization = new OrganizationImportInfo { Name = "Org " + data.Code, ExternalId = "ORG" + data.Code }
                                                             },
                       CounterValues = new Dictionary<string, string> { { "Level " + data.Code, level } }
                   };
        }
    }
}
