using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Card.Common
{
    public static class Util
    {
        private const char IdsSeparator = ',';

        /// <summary>The inclusive end of a span: a date without time of day takes in the whole of that day.</summary>
        public static DateTime EndOfSpan(DateTime to)
        {
            return to.TimeOfDay == TimeSpan.Zero ? to.AddDays(1).AddTicks(-1) : to;
        }

        /// <summary>The format filled with the parameters when there are any, else the format itself.</summary>
        public static string GetMessage(string format, params object[] p)
        {
            if (format == null || p == null || p.Length == 0)
            {
                return format;
            }
            return string.Format(format, p);
        }

        /// <summary>Prepends the symbol to the string until it is at least the given length.</summary>
        public static string TryAddStartSymbols(string s, string symbol, int length)
        {
            string result = s;
            while (result.Length < length)
            {
                result = symbol + result;
            }
            return result;
        }

        /// <summary>The ids as comma-separated text (see <see cref="StringToIds"/>).</summary>
        public static string IdsToString(ICollection<Guid> ids)
        {
            return string.Join(IdsSeparator.ToString(), ids.Select(id => id.ToString()));
        }

        /// <summary>The ids of a text made by <see cref="IdsToString"/>.</summary>
        public static IList<Guid> StringToIds(string s)
        {
            return s.Split(IdsSeparator).Select(Guid.Parse).ToList();
        }
    }
}
