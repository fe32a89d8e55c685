using System.Collections.Generic;
using System.Drawing;

namespace Teldetix
{
    public enum TabulationType
    {
        Abs,
        Sectors,
        Regular
    }

    public interface ITabulationResult
    {
        double? Result1
        {
            get;
        }

        double? Result2
        {
            get;
        }
    }

    public class MinMax
    {
        public double? Min
        {
            get; set;
        }

        public double? Max
        {
            get; set;
        }
    }

    public class RowCol
    {
        public RowCol(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row
        {
            get;
        }

        public int Column
        {
            get;
        }
    }

    /// <summary>
    /// Counts respondents of the raw data. A query is terms joined by " OR ", each an optional "$",
    /// a column name and a range in parentheses, where "#1" stands for the range argument.
    /// </summary>
    public interface ITabulation
    {
        ITabulationResult Calculate(string query, string range, string restriction, TabulationType type);

        ITabulationResult CalculateFullQueryRegular(string fullQuery, string restriction);

        RowCol[] FindCells(string query, string range, string restriction);

        RowCol[] FindCells(string fullQuery, string restriction);

        /// <summary>
        /// Throws "Empty argument" for blank input, and a message for text it cannot parse.
        /// </summary>
        void CheckRange(string range);

        void CheckRestriction(string restriction);

        /// <summary>
        /// Returns nulls for an unknown or empty column; never throws.
        /// </summary>
        MinMax CalculateMinMax(string column);

        /// <summary>
        /// "min to max" over all parts of the ranges, null for none. With limits, throws unless the
        /// range covers min..max.
        /// </summary>
        string GetMinMaxRange(string[] ranges, double? min = null, double? max = null);

        bool AreRangesEqual(string range1, string range2);

        void MarkImportedRawdata(string[] columns, Color color);
    }

    public interface ILangResource
    {
        string Filter
        {
            get;
        }

        string Note
        {
            get;
        }

        event System.Action Changed;
    }

    public interface ITableSettings
    {
        char OvercodeSymbol
        {
            get;
        }

        IEnumerable<int> CodesNotOvercode
        {
            get;
        }
    }
}
