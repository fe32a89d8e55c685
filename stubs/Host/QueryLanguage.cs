// Stands in for the spreadsheet host's tabulation module: the parser of its query language
// (terms joined by " OR ", each an optional "$", a raw-data column and a range in parentheses).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Teldetix.Host
{
    /// <summary>
    /// A range: one or more parts joined by ";", each "a to b" (spaces optional) or a single number.
    /// Bounds are inclusive; numbers may be written in the invariant or the current culture.
    /// </summary>
    public sealed class RangeSet
    {
        private static readonly Regex _fromToRegex = new Regex(@"^\s*(\S+?)\s*to\s*(\S+)\s*$", RegexOptions.IgnoreCase);

        private readonly List<(double Low, double High)> _parts;

        private RangeSet(List<(double Low, double High)> parts)
        {
            _parts = parts;
        }

        public IReadOnlyList<(double Low, double High)> Parts => _parts;

        public double Min => _parts.Min(p => p.Low);

        public double Max => _parts.Max(p => p.High);

        public static RangeSet Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("Empty argument");
            }

            var parts = new List<(double Low, double High)>();
            foreach (string part in text.Split(';'))
            {
                if (string.IsNullOrWhiteSpace(part))
                {
                    continue;
                }
                parts.Add(ParsePart(part.Trim()));
            }

            if (parts.Count == 0)
            {
                throw new FormatException($"'{text}' holds no range");
            }
            return new RangeSet(parts);
        }

        public bool Contains(double value)
        {
            return _parts.Any(p => p.Low <= value && value <= p.High);
        }

        /// <summary>
        /// The parts sorted and with overlapping parts merged, so that equal value sets give equal
        /// lists.
        /// </summary>
        public List<(double Low, double High)> Normalized()
        {
            var merged = new List<(double Low, double High)>();
            foreach (var part in _parts.OrderBy(p => p.Low))
            {
                if (merged.Count > 0 && part.Low <= merged[^1].High)
                {
                    merged[^1] = (merged[^1].Low, Math.Max(merged[^1].High, part.High));
                }
                else
                {
                    merged.Add(part);
                }
            }
            return merged;
        }

        public static string Format(double low, double high)
        {
            return FormatNumber(low) + " to " + FormatNumber(high);
        }

        public static string FormatNumber(double value)
        {
            return value.ToString(CultureInfo.CurrentCulture);
        }

        public static bool TryParseNumber(string text, out double value)
        {
            if ((double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                 || double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                && double.IsFinite(value))
            {
                return true;
            }
            value = 0;
            return false;
        }

        private static (double Low, double High) ParsePart(string part)
        {
            if (TryParseNumber(part, out double single))
            {
                return (single, single);
            }

            var match = _fromToRegex.Match(part);
            if (!match.Success
                || !TryParseNumber(match.Groups[1].Value, out double low)
                || !TryParseNumber(match.Groups[2].Value, out double high))
            {
                throw new FormatException($"'{part}' is not a range: write a number or 'a to b'");
            }
            if (low > high)
            {
                throw new FormatException($"'{part}' is an empty range: {FormatNumber(low)} is greater than {FormatNumber(high)}");
            }
            return (low, high);
        }
    }

    /// <summary>
    /// One term of a query: the raw-data column (its index) and the range its value must fall in.
    /// </summary>
    public sealed class QueryTerm
    {
        public QueryTerm(int column, RangeSet range)
        {
            Column = column;
            Range = range;
        }

        public int Column
        {
            get;
        }

        public RangeSet Range
        {
            get;
        }
    }

    public static class QueryParser
    {
        public const string RangePlaceholder = "#1";

        private static readonly Regex _orRegex = new Regex(@"\s+OR\s+");

        /// <summary>
        /// Parses a query over the given raw-data columns. "#1" in a term's parentheses is replaced
        /// by rangeArgument; a query holding "#1" with a null rangeArgument throws.
        /// </summary>
        public static List<QueryTerm> Parse(string query, string rangeArgument, IReadOnlyList<string> columns)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                throw new ArgumentException("Empty query");
            }

            var terms = new List<QueryTerm>();
            foreach (string termText in _orRegex.Split(query.Trim()))
            {
                terms.Add(ParseTerm(termText.Trim(), rangeArgument, columns));
            }
            return terms;
        }

        public static int FindColumn(IReadOnlyList<string> columns, string name)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                if (string.Equals(columns[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static QueryTerm ParseTerm(string term, string rangeArgument, IReadOnlyList<string> columns)
        {
            string body = term.StartsWith("$") ? term.Substring(1) : term;
            int open = body.LastIndexOf('(');
            if (open <= 0 || !body.EndsWith(")"))
            {
                throw new FormatException($"'{term}' is not a term of the form Column(range)");
            }

            string name = body.Substring(0, open).Trim();
            int column = FindColumn(columns, name);
            if (column < 0)
            {
                throw new ArgumentException($"There is no column '{name}' in the raw data");
            }

            string range = body.Substring(open + 1, body.Length - open - 2);
            if (range.Contains(RangePlaceholder))
            {
                if (rangeArgument == null)
                {
                    throw new FormatException($"'{term}' holds {RangePlaceholder}, but no range is given");
                }
                range = range.Replace(RangePlaceholder, rangeArgument);
            }
            return new QueryTerm(column, RangeSet.Parse(range));
        }
    }
}
