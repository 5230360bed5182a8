/*
 * Checks the report calls on cards made for this test's card type: counter values per card and per
 * organization, turnover per service, sold cards, usage counts and visits. Each test makes cards,
 * sets counters or runs services through Use, aborts some operations, and then asks for a report
 * limited to the card types in mine and to today. The turnover and count tests expect aborted
 * operations to be left out of their sums and counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Presentation.DTO;
using Xunit;

namespace Brarovo.Card.Tests
{
    /// <summary>Counter, turnover, sold-card, usage-count and visit reports.</summary>
    [Collection("server")]
    public class CounterAndTurnoverReportTests
    {
        /// <summary>
        /// Captured once for the class. Every span runs from Today to Today, so the operations a
        /// test makes fall inside it.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        private readonly TestData data;

        /// <summary>
        /// A one-element filter holding this test's card type, passed to each report so that other
        /// tests' cards don't show.
        /// </summary>
        private readonly List<Guid> mine;

        public CounterAndTurnoverReportTests(ServerFixture fixture)
        {
            data = new TestData(fixture.Service);
            mine = new List<Guid> { data.Group.Id };
        }

        /// <summary>
        /// Runs the service under a fresh operation id and returns that id, so the caller can hand
        /// it to Abort. The organization defaults to the test's own.
        /// </summary>
        private Guid Use(CardAccessor card, Service service, decimal value, string organization = null)
        {
            var id = Guid.NewGuid();
            data.Service.Execute(id, card.ExternalId, organization ?? data.Organization.ExternalId, service.ExternalId, value);
            return id;
        }

        /// <summary>
        /// Adds the counter type and reads it back by code to get its stored id.
        /// </summary>
        private CounterType AddCounterType(string code)
        {
            data.Service.AddCounterType(new CounterType { Name = "Counter " + code, Code = code });
            return data.Service.GetCounterTypes().Single(t => t.Code == code);
        }

        /// <summary>On the card type's template: a manual counter type and one counting purchases.</summary>
        private CounterType[] AddCountersToTemplate()
        {
            // The second code is the Purchase service's id in upper case. The tests expect a
            // counter of that type to count purchases: one Use of Purchase gives 1.
            var types = new[] { AddCounterType("M" + data.Code), AddCounterType(data.Purchase.Id.ToString().ToUpperInvariant()) };
            var group = data.Service.GetAccessorGroup(data.Group.Id);
            group.Templates[0].CounterTypeIds = types.Select(t => t.Id).ToList();
            data.Service.UpdateAccessorGroup(group);
            return types;
        }

        private void SetCounter(CardAccessor card, Guid typeId, decimal value)
        {
            // The counter is changed on a freshly read card, and the whole card is written back.
            var accessor = data.Service.GetCardAccessor(card.Id);
            accessor.Counters.Single(c => c.TypeId == typeId).Value = value;
            data.Service.UpdateAccessor(accessor);
        }

        [Fact]
        public void CardCountersGiveARowPerCardAndCounterOfTheChosenTypes()
        {
            var types = AddCountersToTemplate();
            var card = data.AddCard(100);
            SetCounter(card, types[0].Id, 5);
            Use(card, data.Purchase, 1);
            // Each row is compared as card number, counter type name and value, with the value
            // cast to int.
            Func<List<Guid>, List<CardCountersItem>> get = counterTypes => data.Service.GetCardCountersReport(
                new CardCountersReport { AccessorGroups = mine, CounterTypes = counterTypes }).Items;

            // Null counter types mean all types: the manual 5 and the purchase count 1.
            Assert.Equal(new[] { card.Number + types[0].Name + 5, card.Number + types[1].Name + 1 }.OrderBy(t => t),
                         get(null).Select(i => i.CardNumber + i.CounterTypeName + (int)i.Value).OrderBy(t => t));
            Assert.Equal(types[1].Name, get(new List<Guid> { types[1].Id }).Single().CounterTypeName);
            // An empty list also means all types and gives the same two rows.
            Assert.Equal(2, get(new List<Guid>()).Count);
        }

        [Fact]
        public void ConfigurableCardCountersGiveOneValuePerChosenTypeInItsOrder()
        {
            var types = AddCountersToTemplate();
            var other = AddCounterType("O" + data.Code);
            var card = data.AddCard(100);
            SetCounter(card, types[0].Id, 5);
            Use(card, data.Purchase, 1);
            Use(card, data.Purchase, 1);

            var row = data.Service.GetConfigurableCardCountersReport(new ConfigurableCardCountersReport
                { AccessorGroups = mine, CounterTypes = new List<Guid> { types[1].Id, other.Id, types[0].Id } }).Items.Single();

            // Values follow the chosen order: two purchases give 2, then null because the card has
            // no counter of the other type, then the manual 5.
            Assert.Equal(new object[] { card.Id, 2m, null, 5m }, new object[] { row.CardId }.Concat(row.Values.Cast<object>()));
        }

        [Fact]
        public void OrganizationCountersGiveARowPerOrganizationAndCounter()
        {
            var type = AddCounterType("G" + data.Code);
            var organization = data.Service.GetOrganization(data.Organization.Id);
            // The organization's counter list is replaced by a single counter with value 3.
            organization.Counters = new List<Counter> { new Counter { TypeId = type.Id, Value = 3 } };
            data.Service.UpdateOrganization(organization);

            var row = data.Service.GetOrganizationCountersReport(new OrganizationCountersReport { CounterTypes = new List<Guid> { type.Id } }).Items.Single();

            Assert.Equal(new object[] { data.Organization.Id, data.Organization.Name, type.Name, 3m },
                         new object[] { row.OrganizationId, row.OrganizationName, row.CounterTypeName, row.Value });
        }

        [Fact]
        public void CardTurnoverSumsPerServiceSplitByCardsAndOrganizationsWhenAsked()
        {
            data.Service.AddOrganization(new Organization { Name = "Other " + data.Code, ExternalId = "OTHER" + data.Code });
            var other = data.Service.GetOrganization("OTHER" + data.Code);
            var a = data.AddCard(100);
            var b = data.AddCard(100);
            // A card with no purchases, which should appear only when ShowOnlyUsedCards is false.
            var idle = data.AddCards(1).Single();
            Use(a, data.Purchase, 10);
            Use(b, data.Purchase, 20, other.ExternalId);
            // b's third use, 40, is aborted, so each sum below counts only 10 and 20.
            data.Service.Abort(b, Use(b, data.Purchase, 40));
            Func<bool, bool, bool, List<Guid>, List<CardTurnoverItem>> get = (byCards, byOrganizations, onlyUsed, organizations) =>
                data.Service.GetCardTurnoverReport(new CardTurnoverReport
                    {
                        From = Today, To = Today, CardTypesFilter = mine, ServicesFilter = new List<Guid> { data.Purchase.Id },
                        OrganizationsFilter = organizations, GroupByCards = byCards, GroupByOrganizations = byOrganizations, ShowOnlyUsedCards = onlyUsed
                    }).Items;

            Func<CardTurnoverItem, string> text = i => i.ServiceName + "/" + i.CardNumber + "/" + i.OrganizationName + "/" + i.Count + "/" + (int)i.Sum;
            // Ungrouped, there is one row per service: 2 uses, 10 + 20 = 30, with the card and
            // organization left empty.
            Assert.Equal(data.Purchase.Name + "///2/30", text(get(false, false, true, null).Single()));
            // Grouped by cards, the rows are expected in this order without any sorting.
            Assert.Equal(new[] { a.Number + ":10", b.Number + ":20" }, get(true, false, true, null).Select(i => i.CardNumber + ":" + (int)i.Sum));
            // The idle card still gets a row, with no service name, count 0 and sum 0.
            Assert.Equal("/" + idle.Number + "//0/0", text(get(true, false, false, null).Single(i => i.CardNumber == idle.Number)));
            Assert.Equal(new[] { data.Organization.Name + ":10", other.Name + ":20" },
                         get(false, true, true, null).OrderBy(i => i.Sum).Select(i => i.OrganizationName + ":" + (int)i.Sum));
            // With both groupings and only the other organization in the filter, just b's 20
            // remains.
            Assert.Equal(data.Purchase.Name + "/" + b.Number + "/" + other.Name + "/1/20", text(get(true, true, true, new List<Guid> { other.Id }).Single()));
        }

        [Fact]
        public void CardOperationTurnoverCountsAndSumsPerCardAndService()
        {
            var a = data.AddCard(100);
            var b = data.AddCard(100);
            Use(a, data.Purchase, 10);
            Use(a, data.Purchase, 5);
            data.Service.Abort(a, Use(a, data.Purchase, 40));
            Use(b, data.Purchase, 7);
            Func<List<Guid>, List<CardOperationTurnoverItem>> get = cards => data.Service.GetCardOperationTurnoverReport(
                new CardOperationTurnoverReport { From = Today, To = Today, CardTypesFilter = mine, CardsFilter = cards }).Items;

            // a's purchases of 10 and 5 give count 2 and sum 15, with the aborted 40 left out. The
            // test also expects a top-up row of 1 for 100 from AddCard(100).
            Assert.Equal(new[] { a.ExternalId + data.Purchase.Name + ":2:15", a.ExternalId + data.TopUp.Name + ":1:100" },
                         get(new List<Guid> { a.Id }).Select(i => i.ExternalId + i.ServiceName + ":" + i.Count + ":" + (int)i.Sum).OrderBy(s => s));
            // Without a card filter, each card gives a purchase row and a top-up row: 4 rows.
            Assert.Equal(4, get(null).Count);
        }

        [Fact]
        public void SoldCardsCountCardsCreatedInTheSpanPerCardType()
        {
            var cards = data.AddCards(3);
            // One of three cards is removed, which gives 2 without deleted cards, 3 with them, and
            // no row from tomorrow on.
            data.Service.RemoveAccessor(cards[0].Id);
            Func<DateTime, bool, List<SoldCardsItem>> get = (from, withDeleted) => data.Service.GetSoldCardsReport(
                new SoldCardsReport { AccessorGroups = mine, DateFrom = from, DateTo = Today, IncludeDeletedCards = withDeleted }).Items;

            var row = get(Today, false).Single();
            Assert.Equal(new object[] { data.Group.Name, 2 }, new object[] { row.AccessorGroupName, row.Count });
            Assert.Equal(3, get(Today, true).Single().Count);
            Assert.Empty(get(Today.AddDays(1), true));
        }

        [Fact]
        public void CardUsageCountsCountUsesOfTheChosenServicesPerCard()
        {
            var card = data.AddCard(100);
            Use(card, data.Purchase, 1);
            Use(card, data.Purchase, 1);
            // Three uses with one aborted, so the count is 2.
            data.Service.Abort(card, Use(card, data.Purchase, 1));

            var row = data.Service.GetCardUsageCountsReport(new CardUsageCountsReport
                { AccessorGroups = mine, Services = new List<Guid> { data.Purchase.Id }, DateFrom = Today, DateTo = Today }).Items.Single();

            Assert.Equal(new object[] { card.Number, card.ExternalId, data.Purchase.Name, 2 },
                         new object[] { row.CardNumber, row.ExternalId, row.ServiceName, row.Count });
        }

        [Fact]
        public void VisitsPairEachCameWithTheNextLeft()
        {
            var came = data.AddService("CAME" + data.Code, -1, false);
            var left = data.AddService("LEFT" + data.Code, -1, false);
            var card = data.AddCard(0);
            // The order is left, came, top-up, left, left, came. The first left has no came before
            // it. The first came pairs with lefts[1], and lefts[2] makes no row. The last came has
            // no left after it, so its LeftDate is null.
            Use(card, left, 1);
            Use(card, came, 1);
            Use(card, data.TopUp, 1);
            Use(card, left, 1);
            Use(card, left, 1);
            Use(card, came, 1);
            // Dates of the three left uses in time order, for comparison with the rows.
            var lefts = data.Service.GetServiceOperationHistory().Where(r => r.ServiceId == left.Id).Select(r => r.Date).OrderBy(d => d).ToList();

            var rows = data.Service.GetVisitsReport(new VisitsReport { AccessorGroups = mine, DateFrom = Today, DateTo = Today,
                CameServiceExternalId = came.ExternalId, LeftServiceExternalId = left.ExternalId }).Items;

            Assert.Equal(new[] { card.Number, card.Number }, rows.Select(i => i.CardNumber));
            Assert.Equal(new DateTime?[] { lefts[1], null }, rows.Select(i => i.LeftDate));
            Assert.True(rows[0].CameDate < lefts[1] && rows[1].CameDate > lefts[2]);
        }
    }
}
