using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Card.Domain.BO
{
    public static class CountersUtil
    {
        public static bool HasCountersWithType<TCounter>(ICountable<TCounter> countable, CounterType type)
            where TCounter : AbstractCounter
        {
            return GetCountersWithType(countable, type).Any();
        }

        /// <summary>Sets the text value of the countable's counters of the type and saves them.</summary>
        public static void SetStringCounterValueByType<TCounter>(CounterType type, ICountable<TCounter> countable, string value)
            where TCounter : AbstractCounter
        {
            DateTime now = DateTime.Now;
            foreach (var counter in GetCountersWithType(countable, type))
            {
                counter.TextValue = value;
                counter.LastChangeDate = now;
                counter.SaveOrUpdate();
            }
        }

        /// <summary>Sets the value of the countable's counters of the type and saves them.</summary>
        public static void SetDecimalCounterValueByType<TCounter>(CounterType type, ICountable<TCounter> countable, decimal value)
            where TCounter : AbstractCounter
        {
            DateTime now = DateTime.Now;
            foreach (var counter in GetCountersWithType(countable, type))
            {
                counter.Value = value;
                counter.LastChangeDate = now;
                counter.SaveOrUpdate();
            }
        }

        /// <summary>
        /// How much can still be taken from the account: its value minus its floor (the value of the
        /// account's counter with the code, 0 if none), not below 0 when nonNegative; null without an account.
        /// </summary>
        public static decimal? GetLeftMinValue(string code, Account account, bool nonNegative)
        {
            if (account == null)
            {
                return null;
            }
            AccountCounter floorCounter = FindByCode(account, code);
            decimal floor = floorCounter == null ? 0 : floorCounter.Value;
            decimal left = account.Value - floor;
            return nonNegative && left < 0 ? 0 : left;
        }

        /// <summary>
        /// How much the counter with the code can still grow: its type's MaxValue minus its validated value;
        /// null if there is no such counter or no maximum.
        /// </summary>
        public static decimal? GetLeftMaxValue(string code, ICountable<AccountableCounter> countable)
        {
            AccountableCounter counter = FindByCode(countable, code);
            if (counter == null || counter.Type == null || counter.Type.MaxValue == null)
            {
                return null;
            }
            return counter.Type.MaxValue.Value - counter.GetValidatedValue();
        }

        private static TCounter FindByCode<TCounter>(ICountable<TCounter> countable, string code)
            where TCounter : AbstractCounter
        {
            if (countable == null || countable.Counters == null || code == null)
            {
                return null;
            }
            return countable.Counters.FirstOrDefault(counter => counter != null && !counter.IsDeleted && counter.Code == code);
        }

        private static IEnumerable<TCounter> GetCountersWithType<TCounter>(ICountable<TCounter> countable, CounterType type)
            where TCounter : AbstractCounter
        {
            if (countable == null || countable.Counters == null || type == null)
            {
                return Enumerable.Empty<TCounter>();
            }
            return countable.Counters.Where(counter => counter != null && !counter.IsDeleted && type.Equals(counter.Type)).ToList();
        }
    }
}
