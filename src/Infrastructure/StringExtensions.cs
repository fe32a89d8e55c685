using System;
using System.Linq;

namespace Teldetix
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Ignores case; null counts as "".
        /// </summary>
        public static bool EqualsIC(this string value, string other)
        {
            return string.Equals(value ?? "", other ?? "", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Ignores case; null entries and a null value count as "". A null array contains nothing.
        /// </summary>
        public static bool ContainsIC(this string[] values, string value)
        {
            return values != null && values.Any(v => v.EqualsIC(value));
        }

        /// <summary>
        /// 0-based column index: letters as in a spreadsheet ("A" is 0, "C" is 2, "AA" is 26),
        /// digits as a 1-based number ("3" is 2).
        /// </summary>
        public static int ColumnNumber(this string column)
        {
            var text = (column ?? "").Trim();
            if (text.Length > 0 && text.All(char.IsDigit))
            {
                return int.Parse(text) - 1;
            }
            if (text.Length == 0 || !text.All(c => (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')))
            {
                throw new FormatException("Not a column: \"" + column + "\"");
            }
            int number = 0;
            foreach (var c in text.ToUpperInvariant())
            {
                number = number * 26 + (c - 'A' + 1);
            }
            return number - 1;
        }
    }
}
