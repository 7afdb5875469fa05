using System;

namespace Rhino.ZalriTra.Services
{
    public static class CommonHelper
    {
        /// <summary>
        /// The number in the text, or 0 when it is not one.
        /// </summary>
        public static int ConvertToInt(string value)
        {
            int.TryParse(value, out int result);
            return result;
        }

        static readonly string[] ChineseDigits = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };

        /// <summary>
        /// 1 → 一, 12 → 十二, 52 → 五十二 (0 to 99).
        /// </summary>
        public static string GetChineseNumber(int number)
        {
            if (number < 10)
            {
                return ChineseDigits[number];
            }
            var tens = number / 10 == 1 ? "" : ChineseDigits[number / 10];
            var ones = number % 10 == 0 ? "" : ChineseDigits[number % 10];
            return tens + "十" + ones;
        }

        /// <summary>
        /// The first maxLength characters followed by suffix when the text is longer.
        /// </summary>
        public static string SubString(string value, int maxLength, string suffix)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, maxLength) + suffix;
        }

        /// <summary>
        /// Removes tail from the end of the text, ignoring case.
        /// </summary>
        public static string RemoveLast(this string value, string tail)
        {
            if (value.EndsWith(tail, StringComparison.OrdinalIgnoreCase))
            {
                return value.Substring(0, value.Length - tail.Length);
            }
            return value;
        }
    }
}
