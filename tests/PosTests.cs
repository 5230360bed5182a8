/*
 * Checks till operations on the main server: executing services on cards by track, and looking up
 * cards and organizations. It covers refusals that must leave balances untouched, chained
 * additional services, and aborts by request id, by value and of the last operation. It also
 * checks authorization answers with limits and counters, and system services that change card
 * activity. Balances are read through TestData after each step to show what an operation or its
 * abort did.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Brarovo.Card.Presentation.DTO;
using Xunit;

namespace Brarovo.Card.Tests
{
    [Collection("server")]
    public class PosTests
    {
        private readonly TestData data;

        public PosTests(ServerFixture fixture)
        {
            data = new TestData(fixture.Service);
        }

        [Fact]
        public void PurchaseChangesTheBalanceAndItsCancellationRestoresIt()
        {
            var card = data.AddCard(100);

            var id = Guid.NewGuid();
            // 100 - 30 = 70, both in the response and in the stored balance.
            ServiceResponse response = data.Service.Execute(id, card.ExternalId, data.Organization.ExternalId, data.Purchase.ExternalId, 30);

            Assert.Equal(70, response.Accounts.Single().Value);
            Assert.Equal(70, data.Balance(card.ExternalId));
            // Aborting by the request id restores 100; a second abort of the same id is refused.
            Assert.True(data.Service.Abort(card, id));
            Assert.Equal(100, data.Balance(card.ExternalId));
            Assert.ThrowsAny<FaultException>(() => data.Service.Abort(card, id));
        }

        [Fact]
        public void CardsAreFoundByTrackAndNumberAndUnknownOnesGiveAFault()
        {
            var card = data.AddCard(5);

            // A card is found by its number or by its track (ExternalId); unknown tracks and
            // unknown organization codes give faults.
            Assert.Equal(card.Id, data.Service.GetAccessorByNumber(card.Number).Id);
            Assert.Equal(5, data.Service.GetAccessor(card.ExternalId).Accounts.Single().Value);
            Assert.Equal(data.Organization.Id, data.Service.GetOrganization(data.Organization.ExternalId).Id);
            Assert.ThrowsAny<FaultException>(() => data.Service.GetAccessor("NO-SUCH-TRACK"));
            Assert.ThrowsAny<FaultException>(() => data.Service.GetOrganization("NO-SUCH-ORG"));
        }

        [Fact]
        public void RefusedOperationsChangeNothing()
        {
            var card = data.AddCard(10);
            // The second of two cards created inactive.
            var inactive = data.AddCards(2, false).Last();

            // Three refusals: a purchase of 11 exceeds the balance of 10, a top-up on an inactive
            // card, and an empty track, which throws ArgumentException rather than a fault.
            Assert.ThrowsAny<FaultException>(() => data.Service.Execute(Guid.NewGuid(), card.ExternalId, data.Organization.ExternalId, data.Purchase.ExternalId, 11));
            Assert.ThrowsAny<FaultException>(() => data.Service.Execute(Guid.NewGuid(), inactive.ExternalId, data.Organization.ExternalId, data.TopUp.ExternalId, 1));
            Assert.Throws<ArgumentException>(() => data.Service.Execute(Guid.NewGuid(), "", data.Organization.ExternalId, data.Purchase.ExternalId, 1));

            Assert.Equal(10, data.Balance(card.ExternalId));
            // The balance stays at 10, and no purchase appears among the card's last ten
            // operations.
            Assert.DoesNotContain(data.Service.GetLastOperationsByAccessor(card.ExternalId, false, 10), r => r.ServiceId == data.Purchase.Id);
        }
    
        [Fact]
        public void AdditionalServicesRunAsChainedRequestsAndAbortWithTheirParent()
        {
            var card = data.AddCard(100);
            // buy is created with bonus.Id; executing it also runs bonus as a chained request with
            // ParentRequestId set, and the balance expected afterwards is 85.
            var bonus = data.AddService("BONUS" + data.Code, -5, false);
            var buy = data.AddService("BUYB" + data.Code, 1, true, bonus.Id);
            var id = Guid.NewGuid();

            data.Service.Execute(id, card.ExternalId, data.Organization.ExternalId, buy.ExternalId, 20);
            Assert.Equal(85, data.Balance(card.ExternalId));
            var chained = data.Service.GetServiceOperationHistory().Single(r => r.ServiceId == bonus.Id && r.DestinationId == card.Id);
            Assert.NotNull(chained.ParentRequestId);

            // Aborting the last operation undoes both the buy and its chained request: the balance
            // returns to 100, and every request on the card with this ClientRequestId is ABORTED.
            Assert.True(data.Service.AbortLastOperation(card.ExternalId));
            Assert.Equal(100, data.Balance(card.ExternalId));
            Assert.All(data.Service.GetServiceOperationHistory().Where(r => r.DestinationId == card.Id && r.ClientRequestId == id),
                       r => Assert.Equal(ServiceRequestStatus.ABORTED, r.Status));
        }

        [Fact]
        public void AbortByValueTakesOnlyTheLastFinancialOperationWithThatValue()
        {
            var card = data.AddCard(100);
            data.Service.Execute(Guid.NewGuid(), card.ExternalId, data.Organization.ExternalId, data.Purchase.ExternalId, 10);
            data.Service.Execute(Guid.NewGuid(), card.ExternalId, data.Organization.ExternalId, data.Purchase.ExternalId, 15);

            // The balance is 100 - 10 - 15 = 75; only the last financial operation may be aborted
            // by value, so 10 is refused and 15 is accepted, giving 90.
            Assert.ThrowsAny<FaultException>(() => data.Service.Abort(card.ExternalId, 10m));
            Assert.True(data.Service.Abort(card.ExternalId, 15m));
            Assert.Equal(90, data.Balance(card.ExternalId));
            // After the abort the list holds 10 and then 100, with 15 no longer among the recent
            // operations.
            Assert.Equal(new[] { 10m, 100m }, data.Service.GetLastOperationsByAccessor(card.ExternalId, false, 5).Select(r => r.Value));
        }

        [Fact]
        public void AuthorizationAnswersLimitsAndUsesLeftAndStoresItsEvent()
        {
            // The counter type's code is the purchase service id in upper case, and the group
            // template gets that counter, so purchases are limited to MaxValue 2 uses.
            data.Service.AddCounterType(new CounterType { Name = "Uses " + data.Code, Code = data.Purchase.Id.ToString().ToUpperInvariant(), MaxValue = 2 });
            var usesType = data.Service.GetCounterTypes().Single(t => t.Name == "Uses " + data.Code);
            var group = data.Service.GetAccessorGroup(data.Group.Id);
            group.Templates[0].CounterTypeIds = new System.Collections.Generic.List<Guid> { usesType.Id };
            data.Service.UpdateAccessorGroup(group);
            var card = data.AddCard(50);
            data.Service.Execute(Guid.NewGuid(), card.ExternalId, data.Organization.ExternalId, data.Purchase.ExternalId, 20);

            AuthorizedClient client = data.Service.RequestAuthorization(data.Organization.ExternalId, card.Number);

            Assert.Equal(card.ExternalId, client.AccessorNumber);
            Assert.Equal(AuthorizedActivityStatus.ACTIVE, client.State);
            var purchase = client.AvailableServices.Single(s => s.External == data.Purchase.ExternalId);
            // After one purchase of 20 from 50, the limit is 30 and one use of two is left; the
            // next purchase uses it, and the one after that is refused.
            Assert.Equal(30, purchase.MaxLimit);
            Assert.Equal(1, purchase.UsesLeft);
            data.Service.Execute(Guid.NewGuid(), card.ExternalId, data.Organization.ExternalId, data.Purchase.ExternalId, 1);
            Assert.ThrowsAny<FaultException>(() => data.Service.Execute(Guid.NewGuid(), card.ExternalId, data.Organization.ExternalId, data.Purchase.ExternalId, 1));

            Assert.ThrowsAny<FaultException>(() => data.Service.RequestAuthorization(data.Organization.ExternalId, "NO-SUCH-CARD"));
            // Event code 1 is expected for this card's successful authorization, and code 2 for
            // the failed one, whose text names the unknown card.
            var events = data.Service.GetEventsReport(new EventsReport { DateFrom = DateTime.Today, DateTo = DateTime.Now.AddMinutes(1), EventCodes = new System.Collections.Generic.List<int> { 1, 2 } });
            Assert.Contains(events.Items, e => e.TypeCode == 1 && e.AccessorId == card.Id);
            Assert.Contains(events.Items, e => e.TypeCode == 2 && e.Text.Contains("NO-SUCH-CARD"));
        }

        [Fact]
        public void SystemServicesSetTheCardActivity()
        {
            var card = data.AddCard(0);
            var register = data.Service.GetServices().Where(s => s.IsSystem).ToList();

            // System services are found by their ExternalId and run with value 0: SYSTEM_BLOCK
            // suspends the card and SYSTEM_ACTIVATION makes it active again.
            data.Service.Execute(Guid.NewGuid(), card.ExternalId, data.Organization.ExternalId, register.Single(s => s.ExternalId == "SYSTEM_BLOCK").ExternalId, 0);
            Assert.Equal(ActivityStatus.SUSPENDED, data.Service.GetAccessor(card.ExternalId).Activity);
            data.Service.Execute(Guid.NewGuid(), card.ExternalId, data.Organization.ExternalId, register.Single(s => s.ExternalId == "SYSTEM_ACTIVATION").ExternalId, 0);
            Assert.Equal(ActivityStatus.ACTIVE, data.Service.GetAccessor(card.ExternalId).Activity);
            // The purchase must be among the services offered to the test group at the test
            // organization.
            Assert.Contains(data.Service.GetServicesForAccessorGroup(data.Group.Id, data.Organization.ExternalId), s => s.External == data.Purchase.ExternalId);
        }
    }
}
