/*
 * Exercises the main server's replication side through the service client held by the shared
 * server fixture. The tests act as a till that registers, pulls nomenclature by revision, uploads
 * requests and events, and triggers offline processing. Each test builds its data through TestData
 * and a fresh RegistrationInfo. Results are checked through the service, or by reading stored
 * entities straight from the server's EntitiesManager. Offline processing runs in the background,
 * so tests that force it poll with WaitFor until stored requests leave the Queued state or the
 * balance reaches the expected sum. One test works on a ReplicationPartCache alone, with no server
 * calls, to check concurrent adds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Card.Domain.BO.Replication;
using Brarovo.Card.Presentation.DTO;
using Brarovo.Card.Presentation.Helpers;
using Xunit;

namespace Brarovo.Card.Tests
{
    /// <summary>
    /// Shares the "server" collection fixture, so xUnit runs these classes one after another on the
    /// same server; any shared state a test changes, such as the replication flag, must be set back
    /// before the test ends.
    /// </summary>
    [Collection("server")]
    public class MainServerTests
    {
        private readonly ServerFixture fixture;
        private readonly TestData data;
        /// <summary>
        /// A till identity that is new to the server in every test, because xUnit builds a fresh
        /// class instance per test; its name carries data.Code.
        /// </summary>
        private readonly RegistrationInfo pos;

        public MainServerTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            data = new TestData(fixture.Service);
            pos = new RegistrationInfo { InstanceId = Guid.NewGuid(), InstanceName = "Till " + data.Code, Version = "1.0" };
        }

        [Fact]
        public void UnknownPosServerIsRegistered()
        {
            // Asking for registration info with an id the server has not seen registers that till;
            // the GetAllRegisteredServers check below expects it with IsSelf false and the version
            // taken from the request.
            RegistrationInfo answer = data.Service.GetUpdatedRegistrationInfo(pos);

            Assert.Equal(pos.InstanceId, answer.InstanceId);
            Assert.Equal(pos.InstanceName, answer.InstanceName);
            Assert.False(answer.IsBanned);
            Assert.Contains(data.Service.GetAllRegisteredServers(), s => s.Id == pos.InstanceId && !s.IsSelf && s.Version == "1.0");
            // A request without an InstanceId, so Guid.Empty, gets null back instead of a
            // registration.
            Assert.Null(data.Service.GetUpdatedRegistrationInfo(new RegistrationInfo { InstanceName = "No id" }));
        }

        [Fact]
        public void NomenclatureGivesWhatChangedAfterTheRevision()
        {
            var card = data.AddCard(0);
            // Revision 0 asks for everything, so the first pull must include the new card, the
            // test services, the accessor group and the system services register.
            Nomenclature all = data.Service.GetNomenclature(0, pos);
            Assert.Contains(all.Cards, c => c.Id == card.Id);
            Assert.Contains(all.Services, s => s.Id == data.Purchase.Id);
            Assert.Contains(all.AccessorGroups, g => g.Id == data.Group.Id);
            Assert.NotNull(all.SystemServicesRegister);

            data.Service.RemoveOrganization(data.Organization.Id);
            // Removing the organization moves the revision on, and a pull from the previous
            // revision returns just that organization and no cards.
            Nomenclature changed = data.Service.GetNomenclature(all.Revision, pos);

            Assert.Equal(data.Organization.Id, changed.Organizations.Single().Id);
            Assert.Empty(changed.Cards);
            Assert.True(changed.Revision > all.Revision);
            // The server records the revision the till last asked from as its imported revision,
            // which here is all.Revision and not the newer changed.Revision.
            Assert.Equal(all.Revision, data.Service.GetAllRegisteredServers().Single(s => s.Id == pos.InstanceId).ImportedRevision);
            data.Service.UnmarkDeleted(data.Organization.Id);
            data.Service.Execute(Guid.NewGuid(), card.ExternalId, data.Organization.ExternalId, data.TopUp.ExternalId, 9);
            // A top-up of 9 on a card that started at 0 changes its account, so the card shows up
            // again in the next delta with the value 9.
            Assert.Equal(9, data.Service.GetNomenclature(changed.Revision, pos).Cards.Single(c => c.Id == card.Id).Accounts.Single().Value);
        }

        [Fact]
        public void NomenclatureIsWalkedInParts()
        {
            var cards = data.AddCards(7);
            var seen = new HashSet<Guid>();
            var revision = new RevisionInfo();
            int parts = 0;
            // Walks the partitioned nomenclature by feeding each part's RevisionInfo into the next
            // request; the loop ends on the first part that has neither cards nor organizations.
            for (Nomenclature part = data.Service.GetNomenclature(revision, pos); part.Cards.Count + part.Organizations.Count > 0; part = data.Service.GetNomenclature(revision, pos))
            {
                // No part may carry more than three cards and clients together; with seven new
                // cards that forces at least three parts (7 / 3 rounded up), which the check after
                // the loop expects.
                Assert.True(part.Cards.Count + part.Clients.Count <= 3);
                seen.UnionWith(part.Cards.Select(c => c.Id));
                revision = part.RevisionInfo;
                parts++;
            }

            // Assert.Subset takes the superset first: every new card must have been seen, while
            // seen may also hold cards left behind by other tests.
            Assert.Subset(seen, new HashSet<Guid>(cards.Select(c => c.Id)));
            Assert.True(parts >= 3);
            data.Service.RemoveAccessor(cards[0].Id);
            // Starting from the last RevisionInfo of the walk, only the removed card comes back.
            Nomenclature removed = data.Service.GetNomenclature(revision, pos);
            Assert.Equal(cards[0].Id, removed.Cards.Single().Id);

            // idle is fetched while nothing has changed; the last assertion expects its revision
            // to equal the one it was asked from.
            Nomenclature idle = data.Service.GetNomenclature(removed.RevisionInfo, pos);
            data.Service.RemoveOrganization(data.Organization.Id);
            // Asked again from removed.RevisionInfo, which idle left unchanged, the pull now
            // carries the removed organization, and the next pull from changed.RevisionInfo
            // carries no organizations.
            Nomenclature changed = data.Service.GetNomenclature(removed.RevisionInfo, pos);
            Assert.Equal(data.Organization.Id, changed.Organizations.Single().Id);
            Assert.Empty(data.Service.GetNomenclature(changed.RevisionInfo, pos).Organizations);
            Assert.Equal(removed.RevisionInfo.Revision, idle.RevisionInfo.Revision);
        }

        [Fact]
        public void PartsAddedWhileOthersAreCleanedOrReadAreKept()
        {
            // Works on the cache alone, with no server, to check that DeleteLessThanRevision and
            // GetPartByRevisionAndPart running at the same time as adds never lose parts.
            var cache = new CountedPartCache();
            var instance = Guid.NewGuid();
            // Four LongRunning tasks, each on its own thread, add 10000 parts each for one
            // instance.
            var adders = Enumerable.Range(0, 4).Select(t => Task.Factory.StartNew(() =>
            {
                for (int i = 0; i < 10000; i++)
                {
                    cache.AddPart(instance, new ReplicationPart(instance, 1, i, new List<Guid>()));
                }
            }, TaskCreationOptions.LongRunning)).ToArray();
            // The cleaner loops until every adder is done; the final count expects these calls to
            // remove none of the added parts, so their job is to contend with the adders.
            var cleaner = Task.Factory.StartNew(() =>
            {
                while (!adders.All(a => a.IsCompleted))
                {
                    cache.DeleteLessThanRevision(instance, 1);
                    cache.GetPartByRevisionAndPart(instance, 1, -1);
                }
            }, TaskCreationOptions.LongRunning);

            Task.WaitAll(adders.Concat(new[] { cleaner }).ToArray());
            // 4 tasks × 10000 parts = 40000; any part lost while the cleaner ran would make the
            // count fall short.
            Assert.Equal(40000, cache.Count(instance));
        }

        [Fact]
        public void UploadedRequestsAreProcessedOfflineIntoTheBalance()
        {
            var card = data.AddCard(0);
            // The top-up of 25 and the purchase of 10 net 15; cancel aborts the purchase through
            // its related id, and broken names a random service id, which the test expects to end
            // as Failed.
            var topUp = Request(data.TopUp.Id, card.Id, 25, ServiceRequestStatus.PROCESSED, null);
            var purchase = Request(data.Purchase.Id, card.Id, 10, ServiceRequestStatus.PROCESSED, null);
            var cancel = Request(data.Purchase.Id, card.Id, 10, ServiceRequestStatus.ABORTED, purchase.Id);
            var broken = Request(Guid.NewGuid(), card.Id, 1, ServiceRequestStatus.PROCESSED, null);

            Assert.True(data.Service.UploadServiceRequests(new List<ExternalServiceRequest> { topUp, purchase, broken }, pos));
            // topUp is sent a second time together with the cancel; the single history entry for
            // its ClientRequestId, checked below, shows the repeat is not applied twice.
            Assert.True(data.Service.UploadServiceRequests(new List<ExternalServiceRequest> { topUp, cancel }, pos));
            // Only the three listed ids are processed first, giving 0 + 25 - 10 = 15 while broken
            // fails; the null call then takes the remaining cancel, which restores the 10 and
            // gives 25.
            data.Service.ForceOfflineProcessing(new List<Guid> { topUp.Id, purchase.Id, broken.Id });
            WaitFor(() => data.Balance(card.ExternalId) == 15);
            data.Service.ForceOfflineProcessing(null);
            WaitFor(() => data.Balance(card.ExternalId) == 25);

            var stored = Stored(broken.Id);
            Assert.Equal(Domain.BO.ExternalServiceRequestStatus.Failed, stored.Status);
            Assert.False(string.IsNullOrEmpty(stored.ErrorText));
            // A request applied offline is linked to a ServiceRequestId on the stored entity.
            Assert.NotNull(Stored(topUp.Id).ServiceRequestId);
            Assert.Single(data.Service.GetServiceOperationHistory(), r => r.ClientRequestId == topUp.ClientRequestId);
            // Uploading also stamps WhenLastRequestsExported on this till's registration.
            Assert.NotNull(data.Service.GetAllRegisteredServers().Single(s => s.Id == pos.InstanceId).WhenLastRequestsExported);
        }

        [Fact]
        public void OverlappingOfflineRunsApplyEachUploadedRequestOnce()
        {
            var card = data.AddCard(0);
            // The values 1, 2, 4, 8 and 16 sum to 31, and any request applied twice would give a
            // different total, so the balance shows that each was applied once.
            var topUps = new[] { 1, 2, 4, 8, 16 }.Select(value => Request(data.TopUp.Id, card.Id, value, ServiceRequestStatus.PROCESSED, null)).ToList();
            data.Service.UploadServiceRequests(topUps, pos);

            // Two runs are started back to back with empty lists; the wait below expects such a
            // run to pick up every queued upload, so both runs work on the same requests.
            data.Service.ForceOfflineProcessing(new List<Guid>());
            data.Service.ForceOfflineProcessing(new List<Guid>());
            WaitFor(() => topUps.All(r => Stored(r.Id).Status != Domain.BO.ExternalServiceRequestStatus.Queued));
            Thread.Sleep(1000); // a second run overlapping the first would still be applying them

            Assert.Equal(31, data.Balance(card.ExternalId));
            // Five history entries, one per ClientRequestId, confirm there are no duplicates
            // alongside the balance check.
            Assert.Equal(5, data.Service.GetServiceOperationHistory().Count(r => topUps.Any(t => t.ClientRequestId == r.ClientRequestId)));
        }

        [Fact]
        public void ARefusalWithALongTextIsStoredAsFailedWithItsText()
        {
            // Renames the account type to 242 characters, so that the purchase refused on an empty
            // card produces a long error text, which the report must keep with the whole name in
            // it.
            var accountType = data.Service.GetAccountTypes().Single(t => t.Id == data.AccountType.Id);
            accountType.Name = new string('Б', 242);
            data.Service.UpdateAccountType(accountType);
            var card = data.AddCard(0);
            var purchase = Request(data.Purchase.Id, card.Id, 10, ServiceRequestStatus.PROCESSED, null);

            data.Service.UploadServiceRequests(new List<ExternalServiceRequest> { purchase }, pos);
            data.Service.ForceOfflineProcessing(new List<Guid> { purchase.Id });
            WaitFor(() => Stored(purchase.Id).Status != Domain.BO.ExternalServiceRequestStatus.Queued);

            var report = data.Service.GetExternalRequestsReport(new ExternalRequestsReport { DateFrom = DateTime.Today, DateTo = DateTime.Today });
            Assert.Contains(accountType.Name, report.Items.Single(r => r.Id == purchase.Id).ErrorText);
        }

        [Fact]
        public void AnUnknownCardIdIsRefusedAtTheTillAndOffline()
        {
            // A Processable carrying only a fresh Guid gives a card id that the server does not
            // have.
            var unknown = new Processable { Id = Guid.NewGuid() };
            var lost = Request(data.TopUp.Id, unknown.Id, 1, ServiceRequestStatus.PROCESSED, null);

            // At the till, the unknown card gives a WCF fault straight away; offline, the same
            // card id must end as Failed.
            Assert.ThrowsAny<FaultException>(() => data.Service.Execute(Guid.NewGuid(), data.Organization, unknown, data.TopUp.ExternalId, 1));
            data.Service.UploadServiceRequests(new List<ExternalServiceRequest> { lost }, pos);
            data.Service.ForceOfflineProcessing(new List<Guid> { lost.Id });
            WaitFor(() => Stored(lost.Id).Status != Domain.BO.ExternalServiceRequestStatus.Queued);

            Assert.Equal(Domain.BO.ExternalServiceRequestStatus.Failed, Stored(lost.Id).Status);
            // No top-up operation with a null destination may exist, so the failed request left no
            // operation behind.
            Assert.DoesNotContain(data.Service.GetServiceOperationHistory(), r => r.ServiceId == data.TopUp.Id && r.DestinationId == null);
        }

        [Fact]
        public void UploadedEventsAreStoredOnce()
        {
            var uploaded = new Event { Id = Guid.NewGuid(), Date = DateTime.Now, TypeCode = 1, Text = "Till event " + data.Code };

            data.Service.UploadEvents(new List<Event> { uploaded }, pos);
            // The same event id is uploaded twice and must appear once in the report for event
            // code 1.
            data.Service.UploadEvents(new List<Event> { uploaded }, pos);

            var report = data.Service.GetEventsReport(new EventsReport { DateFrom = DateTime.Today, DateTo = DateTime.Now.AddMinutes(1), EventCodes = new List<int> { 1 } });
            Assert.Single(report.Items, e => e.Text == uploaded.Text);
        }

        [Fact]
        public void ReplicationSwitchedOffRefusesTheMainServerJobs()
        {
            // Passing true turns replication off; the finally block turns it back on, because the
            // fixture is shared by the whole collection.
            data.Service.ChangeReplicationActivityFlag(true);
            try
            {
                // With replication off, the main server refuses nomenclature, registration and
                // event upload calls with faults.
                Assert.ThrowsAny<FaultException>(() => data.Service.GetNomenclature(0, pos));
                Assert.ThrowsAny<FaultException>(() => data.Service.GetUpdatedRegistrationInfo(pos));
                Assert.ThrowsAny<FaultException>(() => data.Service.UploadEvents(new List<Event>(), pos));
            }
            finally
            {
                data.Service.ChangeReplicationActivityFlag(false);
            }
        }

        /// <summary>
        /// Builds an uploaded request as if it had been made at this test's till: the source is the
        /// test organization, the destination is the card, related links an abort to the request it
        /// cancels, and Id, ClientRequestId and RequestId are fresh Guids.
        /// </summary>
        private ExternalServiceRequest Request(Guid service, Guid card, decimal value, ServiceRequestStatus status, Guid? related)
        {
            return new ExternalServiceRequest
                   {
                       Id = Guid.NewGuid(), ServiceId = service, SourceId = data.Organization.Id, DestinationId = card, Value = value,
                       ClientRequestId = Guid.NewGuid(), RequestId = Guid.NewGuid(), Date = DateTime.Now, ServiceRequestStatus = status,
                       ExternalServerId = pos.InstanceId, RelatedExternalRequest = related
                   };
        }

        /// <summary>
        /// Reads the stored entity straight from the server's EntitiesManager, bypassing the
        /// service, to see the status, error text and links that offline processing left.
        /// </summary>
        private Domain.BO.ExternalServiceRequest Stored(Guid id)
        {
            return fixture.Server.EntitiesManager.GetById<Domain.BO.ExternalServiceRequest>(id);
        }

        /// <summary>
        /// Exposes the per-instance part count from the cache's PartsByInstances so the concurrency
        /// test can check that no add was lost.
        /// </summary>
        private class CountedPartCache : ReplicationPartCache
        {
            public int Count(Guid instanceId)
            {
                return PartsByInstances[instanceId].Count;
            }
        }

        /// <summary>
        /// Polls the condition every 100 ms and fails the test with the given message once 20
        /// seconds have passed; offline processing runs in the background, so its results only
        /// appear after a delay.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "offline processing did not finish");
                Thread.Sleep(100);
            }
        }
    }
}
