using System;
using System.Text.RegularExpressions;

namespace Openlab.Utils
{
    public static class CrawlHelper
    {
        private static readonly string[] digits = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };

        // The text between the first start and the next end after it; result is untouched when either is missing.
        public static bool TrySubString(string source, string start, string end, ref string result)
        {
            if (source == null)
            {
                return false;
            }
            int from = source.IndexOf(start, StringComparison.Ordinal);
            if (from < 0)
            {
                return false;
            }
            from += start.Length;
            int to = source.IndexOf(end, from, StringComparison.Ordinal);
            if (to < 0)
            {
                return false;
            }
            result = source.Substring(from, to - from);
            return true;
        }

        // An empty value matches nothing.
        public static bool ContainsString(this string source, string value)
        {
            return !string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(value) && source.Contains(value);
        }

        public static bool EqualsString(this string source, string value)
        {
            if (source == null || value == null)
            {
                return source == value;
            }
            return string.Equals(source.Trim(), value.Trim(), StringComparison.Ordinal);
        }

        // A title cleaned for posting: tags, quotes, angle brackets, ampersands and backslashes removed,
        // white space collapsed.
        public static string Filter1(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            text = Regex.Replace(text, "<[^>]*>", string.Empty);
            text = Regex.Replace(text, @"['""<>&\\\p{Cc}]", string.Empty);
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        public static string SubString(string text, int length)
        {
            return text == null || text.Length <= length ? text : text.Substring(0, length);
        }

        // \uXXXX escapes to characters.
        public static string ConvertUnionToGB2312(string text)
        {
            if (text == null)
            {
                return null;
            }
            return Regex.Replace(text, @"\\u([0-9a-fA-F]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }

        // 0 to 99 as Chinese numerals (1 一, 10 十, 12 十二, 20 二十); other numbers as digits.
        public static string ConvertIntToUpper(int num)
        {
            if (num < 0 || num > 99)
            {
                return num.ToString();
            }
            if (num < 10)
            {
                return digits[num];
            }
            return (num < 20 ? string.Empty : digits[num / 10]) + "十" + (num % 10 == 0 ? string.Empty : digits[num % 10]);
        }
    }
}
