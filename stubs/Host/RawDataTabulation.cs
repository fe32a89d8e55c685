// Stands in for the spreadsheet host's tabulation module: counts respondents of the in-memory raw
// data with the host's query language (see QueryLanguage.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Teldetix.Host
{
    public sealed class TabulationResult : ITabulationResult
    {
        public TabulationResult(double? result1, double? result2)
        {
            Result1 = result1;
            Result2 = result2;
        }

        public double? Result1
        {
            get;
        }

        public double? Result2
        {
            get;
        }
    }

    /// <summary>
    /// Result1 is the number of respondents passing the restriction for whom any term matches;
    /// Result2 is that number in percent of the respondents passing the restriction who have a value
    /// in any of the query's columns. Cells found are given as spreadsheet coordinates of the
    /// raw-data sheet: row 1 is the header, column 1 the first column. The tabulation type changes
    /// neither result.
    /// </summary>
    public class RawDataTabulation : ITabulation
    {
        private readonly Workbook _workbook;

        public RawDataTabulation(Workbook workbook)
        {
            _workbook = workbook;
        }

        public ITabulationResult Calculate(string query, string range, string restriction, TabulationType type)
        {
            return Count(QueryParser.Parse(query, range ?? "", _workbook.RawColumns), ParseRestriction(restriction));
        }

        public ITabulationResult CalculateFullQueryRegular(string fullQuery, string restriction)
        {
            return Count(QueryParser.Parse(fullQuery, null, _workbook.RawColumns), ParseRestriction(restriction));
        }

        public RowCol[] FindCells(string query, string range, string restriction)
        {
            return Find(QueryParser.Parse(query, range ?? "", _workbook.RawColumns), ParseRestriction(restriction));
        }

        public RowCol[] FindCells(string fullQuery, string restriction)
        {
            return Find(QueryParser.Parse(fullQuery, null, _workbook.RawColumns), ParseRestriction(restriction));
        }

        public void CheckRange(string range)
        {
            RangeSet.Parse(range);
        }

        public void CheckRestriction(string restriction)
        {
            ParseRestriction(restriction);
        }

        public MinMax CalculateMinMax(string column)
        {
            var result = new MinMax();
            int index = _workbook.FindRawColumn(column);
            if (index < 0)
            {
                return result;
            }

            for (int row = 0; row < _workbook.RawRowCount; row++)
            {
                double? value = _workbook.GetRawValue(row, index);
                if (value.HasValue)
                {
                    result.Min = result.Min.HasValue ? Math.Min(result.Min.Value, value.Value) : value;
                    result.Max = result.Max.HasValue ? Math.Max(result.Max.Value, value.Value) : value;
                }
            }
            return result;
        }

        /// <summary>
        /// Without limits, blank and unparsable entries are skipped and no parts give null. With a
        /// limit, a null or unparsable entry throws, and so does a range that does not reach from
        /// min to max.
        /// </summary>
        public string GetMinMaxRange(string[] ranges, double? min = null, double? max = null)
        {
            bool limited = min.HasValue || max.HasValue;
            var parts = new List<(double Low, double High)>();

            foreach (string range in ranges ?? new string[0])
            {
                if (range == null && limited)
                {
                    throw new ArgumentException("A range to check is missing");
                }
                if (string.IsNullOrWhiteSpace(range))
                {
                    continue;
                }
                if (limited)
                {
                    parts.AddRange(RangeSet.Parse(range).Parts);
                }
                else
                {
                    try
                    {
                        parts.AddRange(RangeSet.Parse(range).Parts);
                    }
                    catch (FormatException)
                    {
                    }
                }
            }

            if (parts.Count == 0)
            {
                if (limited)
                {
                    throw new ArgumentException("There is no range to check");
                }
                return null;
            }

            double low = parts.Min(p => p.Low);
            double high = parts.Max(p => p.High);
            if ((min.HasValue && min.Value < low) || (max.HasValue && max.Value > high))
            {
                throw new ArgumentException(
                    $"The range {RangeSet.Format(low, high)} does not cover {RangeSet.FormatNumber(min ?? low)} to {RangeSet.FormatNumber(max ?? high)}");
            }
            return RangeSet.Format(low, high);
        }

        public bool AreRangesEqual(string range1, string range2)
        {
            return RangeSet.Parse(range1).Normalized().SequenceEqual(RangeSet.Parse(range2).Normalized());
        }

        public void MarkImportedRawdata(string[] columns, Color color)
        {
            _workbook.MarkRawColumns(columns ?? new string[0], color);
        }

        private List<QueryTerm> ParseRestriction(string restriction)
        {
            if (string.IsNullOrWhiteSpace(restriction))
            {
                return null;
            }
            return QueryParser.Parse(restriction, null, _workbook.RawColumns);
        }

        private bool Passes(List<QueryTerm> restriction, int row)
        {
            return restriction == null || restriction.Any(t => Matches(t, row));
        }

        private bool Matches(QueryTerm term, int row)
        {
            double? value = _workbook.GetRawValue(row, term.Column);
            return value.HasValue && term.Range.Contains(value.Value);
        }

        private TabulationResult Count(List<QueryTerm> terms, List<QueryTerm> restriction)
        {
            int matching = 0;
            int answering = 0;

            for (int row = 0; row < _workbook.RawRowCount; row++)
            {
                if (!Passes(restriction, row))
                {
                    continue;
                }
                if (terms.Any(t => _workbook.GetRawValue(row, t.Column).HasValue))
                {
                    answering++;
                }
                if (terms.Any(t => Matches(t, row)))
                {
                    matching++;
                }
            }

            double? percent = answering == 0 ? null : matching * 100.0 / answering;
            return new TabulationResult(matching, percent);
        }

        private RowCol[] Find(List<QueryTerm> terms, List<QueryTerm> restriction)
        {
            var cells = new List<RowCol>();

            for (int row = 0; row < _workbook.RawRowCount; row++)
            {
                if (!Passes(restriction, row))
                {
                    continue;
                }
                foreach (int column in terms.Where(t => Matches(t, row)).Select(t => t.Column).Distinct())
                {
                    cells.Add(new RowCol(row + 2, column + 1));
                }
            }
            return cells.ToArray();
        }
    }
}
