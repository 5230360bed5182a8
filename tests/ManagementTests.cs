/*
 * Drives the management side of the service through the shared server fixture. The tests create,
 * update, remove and restore nomenclature, clients, cards, counter types, scheduled tasks and
 * registered servers, and read them back through both full and light queries. Refused calls are
 * expected to come back as WCF faults, leaving stored data unchanged. The last test goes below the
 * service to the EntitiesManager to check that RunTransacted discards every save made before an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Brarovo.Card.Presentation.DTO;
using Xunit;

namespace Brarovo.Card.Tests
{
    /// <summary>
    /// Uses the same shared server collection as the other classes, so changes such as the
    /// replication flag are set back within the test.
    /// </summary>
    [Collection("server")]
    public class ManagementTests
    {
        private readonly ServerFixture fixture;
        private readonly TestData data;

        public ManagementTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            data = new TestData(fixture.Service);
        }

        [Fact]
        public void NomenclatureIsUpdatedRemovedAndBroughtBack()
        {
            var service = data.Service;
            // The new type is found again by its name, which carries data.Code, and the Single
            // lookup relies on that.
            service.AddServiceType(new ServiceType { Name = "Type " + data.Code });
            var serviceType = service.GetServiceTypes().Single(t => t.Name == "Type " + data.Code);
            var accountType = service.GetAccountTypes().Single(t => t.Id == data.AccountType.Id);
            accountType.Name = "Renamed " + data.Code;
            service.UpdateAccountType(accountType);
            // The purchase service is reloaded; its type, external mapping, groups, organizations
            // and first strategy coefficient are changed and saved in one update, and the light
            // query below must show all five changes.
            var purchase = service.GetService(data.Purchase.Id);
            purchase.ServiceTypeId = serviceType.Id;
            purchase.ExternalMapping = new List<string> { "SALE" + data.Code };
            purchase.AccessorGroupIds = new List<Guid> { data.Group.Id };
            purchase.OrganizationIds = new List<Guid> { data.Organization.Id };
            purchase.Strategies[0].Coefficient = 2;
            service.UpdateService(purchase);

            Assert.Equal("Renamed " + data.Code, service.GetAccountTypes().Single(t => t.Id == accountType.Id).Name);
            // GetAllServicesLight still carries mappings, group and organization ids and
            // strategies, so the update can be checked there.
            var stored = service.GetAllServicesLight().Single(s => s.Id == purchase.Id);
            Assert.Equal(serviceType.Id, stored.ServiceTypeId);
            Assert.Equal(new[] { "SALE" + data.Code }, stored.ExternalMapping);
            Assert.Equal(new[] { data.Group.Id }, stored.AccessorGroupIds);
            Assert.Equal(new[] { data.Organization.Id }, stored.OrganizationIds);
            // Single: the purchase is expected to keep exactly one strategy.
            Assert.Equal(2, stored.Strategies.Single().Coefficient);

            // Removing an organization only hides it: the light list drops it, GetOrganization by
            // id still returns it, and UnmarkDeleted brings it back into GetOrganizations.
            service.RemoveOrganization(data.Organization.Id);
            Assert.DoesNotContain(service.GetAllOrganizationsLight(), o => o.Id == data.Organization.Id);
            Assert.Equal(data.Organization.Id, service.GetOrganization(data.Organization.Id).Id);
            service.UnmarkDeleted(data.Organization.Id);
            Assert.Contains(service.GetOrganizations(), o => o.Id == data.Organization.Id);
        }

        [Fact]
        public void CardsAndClientsAreKeptWithTheirParts()
        {
            var service = data.Service;
            // Adds two clients in one call: one tied to the organization with notification periods
            // in a set order, and one with only a name and a code, which is not checked later.
            service.AddClients(new List<Client>
                               {
                                   new Client { Name = "Анна", Code = "A" + data.Code, OrganizationId = data.Organization.Id, NotificationPeriods = new List<IntervalType> { IntervalType.Week, IntervalType.Year } },
                                   new Client { Name = "Борис", Code = "B" + data.Code }
                               });
            var anna = service.GetClients().Single(c => c.Code == "A" + data.Code);
            Assert.Equal(data.Organization.Id, service.GetClient(anna.Id).OrganizationId);
            // The periods come back in the order they were given, Week then Year.
            Assert.Equal(new[] { IntervalType.Week, IntervalType.Year }, anna.NotificationPeriods.ToArray());
            anna.EMail = "anna@example.org";
            service.UpdateClient(anna);

            // The card is owned by the client just read back, and it starts with one account of 12
            // on the test account type.
            service.AddAccessors(new List<Accessor>
                                 {
                                     new CardAccessor
                                     {
                                         ExternalId = "CARD" + data.Code, Number = "NUM" + data.Code, GroupId = data.Group.Id, OwnerId = anna.Id, Activity = ActivityStatus.ACTIVE,
                                         Accounts = new List<Account> { new Account { TypeId = data.AccountType.Id, Value = 12 } }
                                     }
                                 });
            var card = service.GetAllCardAccessorsLight().Single(c => c.ExternalId == "CARD" + data.Code);
            Assert.Equal(12, service.GetCardAccessor(card.Id).Accounts.Single().Value);
            Assert.Equal("anna@example.org", service.GetAllClientsLight().Single(c => c.Id == anna.Id).EMail);

            // Changing the account value and the number on the light card and saving it with
            // UpdateAccessor must keep the owner.
            card.Accounts[0].Value = 40;
            card.Number = "NEW" + data.Code;
            service.UpdateAccessor(card);
            // GetAccessors returns the base Accessor type, so the result is cast to read Number
            // and Accounts.
            var updated = (CardAccessor)service.GetAccessors().Single(a => a.Id == card.Id);
            Assert.Equal("NEW" + data.Code, updated.Number);
            Assert.Equal(40, updated.Accounts.Single().Value);
            Assert.Equal(anna.Id, updated.OwnerId);

            // After removal, the card and the client are gone from both the light and the full
            // lists.
            service.RemoveAccessor(card.Id);
            service.RemoveClient(anna.Id);
            Assert.DoesNotContain(service.GetAllCardAccessorsLight(), c => c.Id == card.Id);
            Assert.DoesNotContain(service.GetClients(), c => c.Id == anna.Id);
        }

        [Fact]
        public void ScheduledTasksAndCounterTypesAreStored()
        {
            var service = data.Service;
            // A counter type with a monthly period and a scheduled task on the top-up service; the
            // task's cron expression is changed and then read back by id and through the light
            // list.
            service.AddCounterType(new CounterType { Name = "Visits " + data.Code, Code = "V" + data.Code, MaxValue = 3, Period = IntervalType.Month });
            var counterType = service.GetCounterTypes().Single(t => t.Code == "V" + data.Code);
            Assert.Equal(IntervalType.Month, counterType.Period);
            service.AddScheduledTask(new ScheduledTask { Name = "Nightly " + data.Code, ServiceId = data.TopUp.Id, CronExpression = "0 0 3 * * ?" });
            var task = service.GetScheduledTasks().Single(t => t.Name == "Nightly " + data.Code);
            task.CronExpression = "0 0 4 * * ?";
            service.UpdateScheduledTask(task);

            Assert.Equal("0 0 4 * * ?", service.GetScheduledTaskById(task.Id).CronExpression);
            Assert.Equal(data.TopUp.Id, service.GetAllScheduledTasksLight().Single(t => t.Id == task.Id).ServiceId);
            service.RemoveScheduledTask(task.Id);
            service.RemoveCounterType(counterType.Id);
            Assert.DoesNotContain(service.GetScheduledTasks(), t => t.Id == task.Id);
            Assert.DoesNotContain(service.GetCounterTypes(), t => t.Id == counterType.Id);
        }

        [Fact]
        public void RefusalsComeBackAsFaultsWithTheirReason()
        {
            var service = data.Service;
            // Any system service will do; its removal must be refused and it must still be listed
            // afterwards.
            var system = service.GetServices().First(s => s.IsSystem);

            Assert.ThrowsAny<FaultException>(() => service.RemoveService(system.Id));
            // A random Guid names no account type, so its removal faults.
            Assert.ThrowsAny<FaultException>(() => service.RemoveAccountType(Guid.NewGuid()));
            // A card with only a number and no track is refused, and the fault message names the
            // track.
            var fault = Assert.ThrowsAny<FaultException>(() => service.AddAccessor(new CardAccessor { Number = "NOTRACK" }));
            Assert.Contains("track", fault.Message, StringComparison.OrdinalIgnoreCase);
            // An account type with a code but no name is refused.
            Assert.ThrowsAny<FaultException>(() => service.AddAccountType(new AccountType { Code = "X" }));
            Assert.Contains(service.GetServices(), s => s.Id == system.Id);
        }

        [Fact]
        public void RegisteredServersKnowThisServer()
        {
            var service = data.Service;
            // Exactly one registered server is marked IsSelf; it must carry the version
            // EntitiesManager reports and the same id as GetCurrentServerInstance.
            var self = service.GetAllRegisteredServers().Single(s => s.IsSelf);
            Assert.Equal(Domain.BO.EntitiesManager.GetVersion(), self.Version);
            Assert.Equal(self.Id, service.GetCurrentServerInstance().Id);
            // This server cannot be removed, and a blank name is refused.
            Assert.ThrowsAny<FaultException>(() => service.RemoveRegisteredServer(self.Id));
            Assert.ThrowsAny<FaultException>(() => service.UpdateInstanceName(self.Id, " "));

            service.UpdateInstanceName(self.Id, "Main " + data.Code);
            var pos = new RegistrationInfo { InstanceId = Guid.NewGuid(), InstanceName = "Till " + data.Code, Version = "1.0" };
            service.GetUpdatedRegistrationInfo(pos);
            service.UpdateInstanceName(pos.InstanceId, "Till renamed " + data.Code);
            // The flag is read and set back before any assertion runs, so a failing check cannot
            // leave the shared server with replication off.
            service.ChangeReplicationActivityFlag(true);
            bool disabled = service.GetCurrentServerInstance().IsReplicationDisabled;
            service.ChangeReplicationActivityFlag(false);

            Assert.True(disabled);
            Assert.Equal("Main " + data.Code, service.GetCurrentServerInstance().InstanceName);
            Assert.Equal("Till renamed " + data.Code, service.GetAllRegisteredServers().Single(s => s.Id == pos.InstanceId).InstanceName);
            // A till registered by the call above can be renamed and then removed.
            service.RemoveRegisteredServer(pos.InstanceId);
            Assert.DoesNotContain(service.GetAllRegisteredServers(), s => s.Id == pos.InstanceId);
        }

        [Fact]
        public void AThrowRollsTheWholeTransactionBack()
        {
            // Goes below the service to the domain layer, so that two saves and a throw run inside
            // one RunTransacted call.
            var manager = fixture.Server.EntitiesManager;
            var first = new Domain.BO.AccountType { Name = "Rolled back", Code = "R1" + data.Code };

            // Assert.Throws needs the exact type, so RunTransacted must pass the
            // InvalidOperationException out rather than wrap it.
            Assert.Throws<InvalidOperationException>(() => manager.RunTransacted(() =>
            {
                first.SaveOrUpdate();
                new Domain.BO.AccountType { Name = "Rolled back", Code = "R2" + data.Code }.SaveOrUpdate();
                throw new InvalidOperationException();
            }));

            // Neither save survives: the first is looked up by its id, and the second by its code,
            // which starts with R and ends with data.Code.
            Assert.Null(manager.GetById<Domain.BO.AccountType>(first.Id));
            Assert.DoesNotContain(data.Service.GetAccountTypes(), t => t.Code.StartsWith("R") && t.Code.EndsWith(data.Code));
        }
    }
}
