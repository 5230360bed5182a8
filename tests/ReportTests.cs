/*
 * Exercises each report of the card service against the shared server and checks that its sums,
 * filters, paging and date bounds match requests the test made itself. Each test builds its own
 * TestData, whose names carry a fresh code, makes a card, tops it up, buys with it and aborts some
 * purchases, then asks a report about them. Other tests write to the same database, so checks
 * either filter rows to the test's own card, group or code, or compare totals before and after.
 * Reports given null settings or an unknown report type must fail with a FaultException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Brarovo.Card.Presentation.DTO;
using Xunit;

namespace Brarovo.Card.Tests
{
    /// <summary>Operation history, expenses, card usage, events, external request and operations-list reports.</summary>
    [Collection("server")]
    public class ReportTests
    {
        private static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own card
        /// world.
        /// </summary>
        private readonly TestData data;

        /// <summary>
        /// Group filter holding only this test's card group, so reports filtered by it list only
        /// cards made by this test.
        /// </summary>
        private readonly List<Guid> mine;

        public ReportTests(ServerFixture fixture)
        {
            data = new TestData(fixture.Service);
            mine = new List<Guid> { data.Group.Id };
        }

        /// <summary>
        /// Makes a purchase of the given value at the test organization under a fresh request id,
        /// and returns that id so the caller can abort the request.
        /// </summary>
        private Guid Buy(CardAccessor card, decimal value)
        {
            var id = Guid.NewGuid();
            data.Service.Execute(id, card.ExternalId, data.Organization.ExternalId, data.Purchase.ExternalId, value);
            return id;
        }

        /// <summary>
        /// Reads the whole operation history and keeps only requests made to the given card, which
        /// hold both the top-up and the purchases.
        /// </summary>
        private List<ServiceRequest> History(CardAccessor card)
        {
            return data.Service.GetServiceOperationHistory().Where(r => r.DestinationId == card.Id).ToList();
        }

        [Fact]
        public void OperationHistoryByPeriodTakesInBothBounds()
        {
            var card = data.AddCard(50);
            Buy(card, 7);
            // AddCard's top-up is in the history too, so the purchase is picked out by its
            // service.
            var buy = History(card).Single(r => r.ServiceId == data.Purchase.Id);

            // A period whose start and end are both the request's own timestamp still returns it,
            // so both bounds are inclusive.
            Assert.Contains(data.Service.GetServiceOperationHistoryByPeriod(buy.Date, buy.Date), r => r.Id == buy.Id);
            // Today is midnight, yet a period from Today to Today finds a request made later that
            // day, so the end date covers its whole day.
            Assert.Contains(data.Service.GetServiceOperationHistoryByPeriod(Today, Today), r => r.Id == buy.Id);
            // Starting ten ticks after the request drops it, which shows the start bound is
            // compared at full time precision.
            Assert.DoesNotContain(data.Service.GetServiceOperationHistoryByPeriod(buy.Date.AddTicks(10), Today.AddDays(1)), r => r.Id == buy.Id);
        }

        [Fact]
        public void ExpensesSumActiveFinancialRequestsPerDayMonthOrSpanAndUnknownTypeIsRefused()
        {
            Func<ExpensesPerPeriodReportType, DateTime, DateTime, List<ExpensesPerPeriodItem>> get = (type, from, to) =>
                data.Service.GetExpensesPerPeriodReport(type, new ExpensesPerPeriodReport { DateFrom = from, DateTo = to }).Items;
            var types = new[] { ExpensesPerPeriodReportType.GroupedByDay, ExpensesPerPeriodReportType.GroupedByMonth, ExpensesPerPeriodReportType.Common };
            // Totals already in the shared database, per report type, so the check below compares
            // the growth instead of absolute sums.
            var before = types.ToDictionary(t => t, t => get(t, Today.AddDays(-1), Today).Sum(i => i.Value));

            var card = data.AddCard(100);
            data.Service.Abort(card, Buy(card, 10));
            Buy(card, 20);
            // Non-financial service with value 5, which must stay out of the expenses.
            data.Service.Execute(Guid.NewGuid(), card.ExternalId, data.Organization.ExternalId, data.AddService("FREE" + data.Code, -1, false).ExternalId, 5);

            foreach (var type in types)
            {
                // Worked total: top-up 100 plus purchase 20 gives 120, while the aborted purchase
                // of 10 and the non-financial 5 add nothing, for each of the three types.
                Assert.Equal(before[type] + 120, get(type, Today.AddDays(-1), Today).Sum(i => i.Value));
            }
            var first = new DateTime(Today.Year, Today.Month, 1);
            Func<ExpensesPerPeriodReportType, DateTime, DateTime[]> bounds = (type, from) =>
                get(type, from, Today).Select(i => new[] { i.DateFrom, i.DateTo }).Single();
            // Day grouping from yesterday gives only today's row, bounded to today on both ends.
            Assert.Equal(new[] { Today, Today }, bounds(ExpensesPerPeriodReportType.GroupedByDay, Today.AddDays(-1)));
            // Month grouping widens the row to the calendar month; for example, a day in February
            // of a non-leap year gives February 1 to February 28.
            Assert.Equal(new[] { first, first.AddMonths(1).AddDays(-1) }, bounds(ExpensesPerPeriodReportType.GroupedByMonth, Today));
            Assert.Equal(new[] { Today.AddDays(-1), Today }, bounds(ExpensesPerPeriodReportType.Common, Today.AddDays(-1)));
            // A span in the future still yields one row, with a value of 0.
            Assert.Equal(0, get(ExpensesPerPeriodReportType.Common, Today.AddDays(1), Today.AddDays(2)).Single().Value);
            // 99 is not a defined report type, so the service must refuse it.
            Assert.ThrowsAny<FaultException>(() => get((ExpensesPerPeriodReportType)99, Today, Today));
        }

        [Fact]
        public void CardUsageCountsAndSumsActiveRequestsOfCardsOfTheChosenTypes()
        {
            var used = data.AddCard(100);
            Buy(used, 10);
            data.Service.Abort(used, Buy(used, 15));
            Func<List<Guid>, List<CardUsageItem>> get = groups => data.Service.GetCardUsagesReport(
                new CardUsageReport { DateFrom = Today, DateTo = Today, AccessorGroups = groups }).Items;

            var row = get(mine).Single(i => i.CardId == used.Id);
            // Count 2 is the top-up and the purchase of 10, and the sum is 100 + 10 = 110; the
            // aborted purchase of 15 is left out of both.
            Assert.Equal(new object[] { used.Number, 2, 110m }, new object[] { row.CardNumber, row.Count, row.Sum });
            // A null group list and an empty one both apply no group filter, while a group id that
            // does not exist leaves the card out.
            Assert.Contains(get(null), i => i.CardId == used.Id);
            Assert.Contains(get(new List<Guid>()), i => i.CardId == used.Id);
            Assert.DoesNotContain(get(new List<Guid> { Guid.NewGuid() }), i => i.CardId == used.Id);
        }

        [Fact]
        public void DetailedCardUsageGivesOneRowPerActiveRequest()
        {
            var card = data.AddCard(100);
            Buy(card, 10);
            data.Service.Abort(card, Buy(card, 15));
            // Ids of the requests still processed, which leaves out the aborted purchase.
            var active = History(card).Where(r => r.Status == ServiceRequestStatus.PROCESSED).Select(r => r.Id).OrderBy(id => id);

            var rows = data.Service.GetDetailedCardUsagesReport(new DetailedCardUsageReport
                { DateFrom = Today, DateTo = Today, AccessorGroups = mine }).Items;

            // Exactly one row per active request, since the group filter limits rows to this
            // test's card.
            Assert.Equal(active, rows.Select(i => i.RequestId).OrderBy(id => id));
            Assert.Equal(110, rows.Where(i => i.CardId == card.Id).Sum(i => i.Value));
            var buy = rows.Single(i => i.ServiceName == data.Purchase.Name);
            // A period set to the purchase's own timestamp returns only the purchase, not the
            // top-up made just before it.
            Assert.Equal(buy.RequestId, data.Service.GetDetailedCardUsagesReport(new DetailedCardUsageReport
                { DateFrom = buy.Date, DateTo = buy.Date, AccessorGroups = mine }).Items.Single().RequestId);
        }

        [Fact]
        public void EventsOfTheChosenCodesComePagedWithTheirTotalCount()
        {
            // The service defines exactly the event type codes 1 and 2.
            Assert.Equal(new[] { 1, 2 }, data.Service.GetAllEventTypes().Select(t => t.Code).OrderBy(c => c));
            for (int i = 0; i < 3; i++)
            {
                // Authorizing an unknown track fails; each attempt must be logged as an event of
                // code 2 whose text holds the track.
                Assert.ThrowsAny<Exception>(() => data.Service.RequestAuthorization(data.Organization.ExternalId, "NOCARD" + data.Code + i));
            }
            Func<List<int>, int, int, EventsReport> get = (codes, size, num) => data.Service.GetEventsReport(
                new EventsReport { EventCodes = codes, DateFrom = Today, DateTo = Today, PageSize = size, PageNum = num });

            var all = get(new List<int> { 2 }, 1000, 0);
            Assert.Equal(3, all.Items.Count(e => e.Text.Contains("NOCARD" + data.Code)));
            // With a page large enough for every event, TotalCount equals the number of items
            // returned.
            Assert.Equal(all.Items.Count, all.TotalCount);
            // PageNum counts from zero, so page 1 of size 2 is items three and four of the full
            // list, and TotalCount ignores paging.
            var page = get(new List<int> { 2 }, 2, 1);
            Assert.Equal(all.TotalCount, page.TotalCount);
            Assert.Equal(all.Items.Skip(2).Take(2).Select(e => e.Id), page.Items.Select(e => e.Id));
            // A null code list applies no code filter.
            Assert.Equal(3, get(null, 1000, 0).Items.Count(e => e.Text.Contains("NOCARD" + data.Code)));
            Assert.DoesNotContain(get(new List<int> { 1 }, 1000, 0).Items, e => e.TypeCode != 1);
        }

        [Fact]
        public void FailedExternalRequestsAreReportedWithTheirError()
        {
            // Card with no balance; the request below names a random service id that was never
            // added.
            var card = data.AddCard(0);
            var request = new ExternalServiceRequest { Id = Guid.NewGuid(), ServiceId = Guid.NewGuid(), SourceId = card.Id,
                DestinationId = data.Organization.Id, Value = 1, ClientRequestId = Guid.NewGuid(), RequestId = Guid.NewGuid(), Date = DateTime.Now };
            data.Service.UploadServiceRequests(new List<ExternalServiceRequest> { request },
                                               new RegistrationInfo { InstanceId = Guid.NewGuid(), InstanceName = "pos" });
            // Offline processing runs apart from this call, so the report is polled until the
            // request shows up.
            data.Service.ForceOfflineProcessing(new List<Guid> { request.Id });

            ExternalServiceRequest failed = null;
            // Polls up to 50 times, 200 ms apart, about 10 seconds in total.
            for (int i = 0; i < 50 && failed == null; i++)
            {
                Thread.Sleep(200);
                failed = data.Service.GetExternalRequestsReport(new ExternalRequestsReport { DateFrom = Today, DateTo = Today })
                    .Items.SingleOrDefault(r => r.Id == request.Id);
            }

            Assert.Equal(ExternalServiceRequestStatus.Failed, failed.Status);
            // A failed request must carry a non-empty error text.
            Assert.False(string.IsNullOrEmpty(failed.ErrorText));
        }

        [Fact]
        public void OperationsListHoldsAbortedRequestsWithStatusAndDeletedCardsOnlyWhenAsked()
        {
            var card = data.AddCard(100);
            Buy(card, 10);
            data.Service.Abort(card, Buy(card, 15));
            var history = History(card);
            Func<bool, List<OperationsListItem>> get = deleted => data.Service.GetOperationsListReport(
                new OperationsListReport { DateFrom = Today, DateTo = Today, IncludeDeletedCards = deleted }).Items
                .Where(i => i.CardNumber == card.Number).ToList();

            // Holds the top-up, the purchase and the aborted purchase of this card.
            var rows = get(false);
            Assert.Equal(history.Select(r => r.Id).OrderBy(id => id), rows.Select(i => i.RequestId).OrderBy(id => id));
            // Each row's status matches the request's status in the history, so the aborted
            // request is listed with its own status.
            Assert.All(rows, i => Assert.Equal(history.Single(r => r.Id == i.RequestId).Status, i.Status));
            Assert.All(rows, i => Assert.Equal(data.Organization.Name, i.OrganizationName));

            // Once the card is removed its rows appear only when IncludeDeletedCards is set, and
            // then all three of them.
            data.Service.RemoveAccessor(card.Id);
            Assert.Empty(get(false));
            Assert.Equal(3, get(true).Count);
        }

        [Fact]
        public void ReportsWithoutSettingsAreRefused()
        {
            // Each report must fail with a FaultException when given null settings.
            Assert.ThrowsAny<FaultException>(() => data.Service.GetExpensesPerPeriodReport(ExpensesPerPeriodReportType.Common, null));
            Assert.ThrowsAny<FaultException>(() => data.Service.GetCardUsagesReport(null));
            Assert.ThrowsAny<FaultException>(() => data.Service.GetDetailedCardUsagesReport(null));
            Assert.ThrowsAny<FaultException>(() => data.Service.GetEventsReport(null));
            Assert.ThrowsAny<FaultException>(() => data.Service.GetExternalRequestsReport(null));
            Assert.ThrowsAny<FaultException>(() => data.Service.GetOperationsListReport(null));
        }
    }
}
