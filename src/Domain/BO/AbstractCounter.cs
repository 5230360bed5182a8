/*
 * Holds a counter's numeric value, text value and time of last change. GetValidatedValue reads the
 * numeric value as 0 when the counter type has a period and the last change falls in a different
 * day, week, month or year than now. Update copies all four stored fields from another counter.
 * ToString shows the text value or the numeric one, depending on the type.
 */
using System;
using System.Globalization;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>A counter (numeric or text value) of a given type.</summary>
    public abstract class AbstractCounter : BaseEntity
    {
        public CounterType Type { get; set; }

        public decimal Value { get; set; }

        public string TextValue { get; set; }

        public DateTime? LastChangeDate { get; set; }

        /// <summary>The code of the counter's type.</summary>
        public string Code
        {
            get { return Type == null ? null : Type.Code; }
        }

        /// <summary>The value, or 0 once the type's period has moved on since the last change.</summary>
        public decimal GetValidatedValue()
        {
            if (Type == null || Type.Period == null || LastChangeDate == null)
            {
                return Value;
            }
            // Example with a Month period: a change on 31 January read on 1 February is in another
            // month. So 0 is returned, while the stored Value stays as it was.
            return IsSamePeriod(LastChangeDate.Value, DateTime.Now, Type.Period.Value) ? Value : 0;
        }

        public override void Update(IUpdatable source)
        {
            var other = (AbstractCounter)source;
            Type = other.Type;
            Value = other.Value;
            TextValue = other.TextValue;
            LastChangeDate = other.LastChangeDate;
        }

        private static bool IsSamePeriod(DateTime first, DateTime second, IntervalType period)
        {
            switch (period)
            {
                case IntervalType.Day:
                    return first.Date == second.Date;
                case IntervalType.Week:
                    return StartOfWeek(first) == StartOfWeek(second);
                case IntervalType.Month:
                    return first.Year == second.Year && first.Month == second.Month;
                case IntervalType.Year:
                    return first.Year == second.Year;
                // An unhandled period counts as the same period, so the value is never reset.
                default:
                    return true;
            }
        }

        private static DateTime StartOfWeek(DateTime date)
        {
            // Weeks start on Monday.
            int daysFromMonday = ((int)date.DayOfWeek + 6) % 7;
            // Example: Sunday has DayOfWeek 0, and (0 + 6) % 7 = 6. So the week of a Sunday starts
            // six days earlier, on Monday.
            return date.Date.AddDays(-daysFromMonday);
        }

        public override string ToString()
        {
            // Invariant culture keeps the decimal separator the same on every machine.
            return string.Format(CultureInfo.InvariantCulture, "Counter {0} {1} = {2}", Id, Code, Type != null && Type.IsTextValue ? TextValue : Value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
