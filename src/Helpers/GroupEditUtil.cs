/*
 * Builds the track and number strings for cards created as a group. For a given index it computes
 * start plus index times step and checks that the digits fit the configured length. It passes the
 * value to a zero-padding helper, then puts it in place of every occurrence of the placeholder in
 * the constant part. The placeholder is "*" when the config gives none. Track and number have
 * separate start, step, length and constant settings but share the placeholder.
 */
using Brarovo.Card.Common;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Presentation.DTO;
using System;

namespace Brarovo.Card.Presentation.Helpers
{
    public class GroupEditUtil
    {
        public const string DEFAULT_VAR_PART_TEMPLATE = "*";

        public static string GetCardTrack(GroupAccessorsCreationConfig config, int number )
        {
            string varTrackPart = GetVarPart(number,
                config.VarTrackPartStart, config.VarTrackPartStep, config.VarTrackPartLength);

            return SetVarPart(config.ConstantTrackPart,
                config.VarPartTemplate ?? DEFAULT_VAR_PART_TEMPLATE, varTrackPart);
        }

        public static string GetCardNumber(GroupAccessorsCreationConfig config, int number)
        {
            string varNumberPart = GetVarPart(number,
                config.VarNumberPartStart, config.VarNumberPartStep, config.VarNumberPartLength);

            return SetVarPart(config.ConstantNumberPart,
                config.VarPartTemplate ?? DEFAULT_VAR_PART_TEMPLATE, varNumberPart);
        }

        public static string GetVarPart(int number, long varPartStart, long varPartStep, int varPartLength)
        {
            // Worked example: start 100, step 5 and number 3 give 115; the int number is widened
            // to long before the multiply.
            long n = varPartStart + number*varPartStep;
            return AddStartZeros(n, varPartLength);
        }

        private static string SetVarPart(string template, string varPartTemplate, string varPart)
        {
            // The constant part comes back unchanged when it is null, when the placeholder is null
            // or blank, or when the placeholder does not occur in it. The variable part has
            // already been computed by then, so a length error is still raised in these cases.
            if (template == null || varPartTemplate == null
                || varPartTemplate.Trim().Length == 0 || !template.Contains(varPartTemplate))
            {
                return template;
            }

            return template.Replace(varPartTemplate, varPart);
        }

        /// <summary>Добавляем нули в начало числа</summary>
        public static string AddStartZeros(long number, int length)
        {
            string s = number.ToString();
            return AddStartZeros(s, length);
        }

        /// <summary>Добавляем нули в начало числа</summary>
        private static string AddStartZeros(string s, int length)
        {
            // The check counts characters of the decimal string: 115 with length 2 throws, and a
            // negative value counts its minus sign, so -5 needs length 2.
            if (s.Length > length)
            {
                throw new BusinessProcessException(
                    "Cannot create card number. Number length is too big.",
                    string.Format("Длина переменной части {0} превышает максимально допустимую {1}", s.Length, length));
            }

            return Util.TryAddStartSymbols(s, "0", length);
        }
    }
}
