// Stands in for the spreadsheet host's workbook: the raw-data sheet, the codebook (source) sheet
// with its selection, the table sheet, workbook names, import marks and the stored questions,
// all held in memory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Teldetix.Host
{
    /// <summary>
    /// A row of the table sheet. StartsQuestion marks the first row of a written question.
    /// </summary>
    public sealed class TableRow
    {
        public TableRow(bool startsQuestion, params string[] cells)
        {
            StartsQuestion = startsQuestion;
            Cells = cells ?? new string[0];
        }

        public bool StartsQuestion
        {
            get;
        }

        public string[] Cells
        {
            get;
        }
    }

    /// <summary>
    /// Rows of the source and table sheets are numbered from 1, as in a spreadsheet; columns of the
    /// source sheet from 0 (column A). Raw data holds one row per respondent below its header row.
    /// </summary>
    public class Workbook
    {
        public const string ValidColumnName = "Valid?";

        private readonly List<string> _rawColumns = new List<string>();
        private readonly List<List<double?>> _rawRows = new List<List<double?>>();
        private readonly List<string[]> _sourceRows = new List<string[]>();
        private readonly List<int> _selectedSourceRows = new List<int>();
        private readonly HashSet<int> _markedSourceRows = new HashSet<int>();
        private readonly Dictionary<string, Color> _markedRawColumns = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
        private readonly List<TableRow> _tableRows = new List<TableRow>();
        private readonly Dictionary<string, int> _names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public event Action RawDataChanged;

        public IReadOnlyList<string> RawColumns => _rawColumns;

        public int RawRowCount => _rawRows.Count;

        public IReadOnlyList<string[]> SourceRows => _sourceRows;

        /// <summary>
        /// The selected source rows, ascending; they may lie below the last filled row.
        /// </summary>
        public IReadOnlyList<int> SelectedSourceRows => _selectedSourceRows;

        public IReadOnlyCollection<int> MarkedSourceRows => _markedSourceRows;

        public IReadOnlyDictionary<string, Color> MarkedRawColumns => _markedRawColumns;

        public IReadOnlyList<TableRow> TableRows => _tableRows;

        /// <summary>
        /// The current row of the table sheet; 0 when none is selected.
        /// </summary>
        public int SelectedTableRow
        {
            get; set;
        }

        public IReadOnlyDictionary<string, int> Names => _names;

        public string SavedQuestions
        {
            get; set;
        }

        public double? GetRawValue(int row, int column)
        {
            return _rawRows[row][column];
        }

        public int FindRawColumn(string name)
        {
            return QueryParser.FindColumn(_rawColumns, name);
        }

        public void SetRawData(IEnumerable<string> columns, IEnumerable<double?[]> rows)
        {
            _rawColumns.Clear();
            _rawColumns.AddRange(columns);
            _rawRows.Clear();
            foreach (var row in rows)
            {
                var cells = row.Take(_rawColumns.Count).ToList();
                while (cells.Count < _rawColumns.Count)
                {
                    cells.Add(null);
                }
                _rawRows.Add(cells);
            }
            _markedRawColumns.Clear();
            RawDataChanged?.Invoke();
        }

        public void AddRawColumn(string name, double? value)
        {
            _rawColumns.Add(name);
            foreach (var row in _rawRows)
            {
                row.Add(value);
            }
            RawDataChanged?.Invoke();
        }

        /// <summary>
        /// Raw data as comma-separated text: a header row of column names, then one row per
        /// respondent holding numbers or blanks. Lines with no content are skipped.
        /// </summary>
        public void LoadRawDataCsv(string text)
        {
            var lines = Csv.Parse(text).Where(l => l.Length > 0).ToList();
            if (lines.Count == 0)
            {
                SetRawData(new string[0], new double?[0][]);
                return;
            }

            string[] header = lines[0].Select(h => h.Trim()).ToArray();
            var rows = new List<double?[]>();
            for (int r = 1; r < lines.Count; r++)
            {
                var row = new double?[header.Length];
                for (int c = 0; c < header.Length && c < lines[r].Length; c++)
                {
                    string cell = lines[r][c].Trim();
                    if (cell.Length == 0)
                    {
                        continue;
                    }
                    if (!RangeSet.TryParseNumber(cell, out double value))
                    {
                        throw new FormatException($"Raw data line {r + 1}, column '{header[c]}': '{cell}' is not a number");
                    }
                    row[c] = value;
                }
                rows.Add(row);
            }
            SetRawData(header, rows);
        }

        public void SetSourceSheet(IEnumerable<string[]> rows)
        {
            _sourceRows.Clear();
            _sourceRows.AddRange(rows.Select(r => r ?? new string[0]));
            _selectedSourceRows.Clear();
            _markedSourceRows.Clear();
        }

        /// <summary>
        /// The source sheet as comma-separated text, one line per sheet row, cells kept untrimmed.
        /// </summary>
        public void LoadSourceSheetCsv(string text)
        {
            SetSourceSheet(Csv.Parse(text));
        }

        /// <summary>
        /// The text of a source cell; "" outside the filled part of the sheet.
        /// </summary>
        public string GetSourceCell(int row, int column)
        {
            if (row < 1 || row > _sourceRows.Count || column < 0 || column >= _sourceRows[row - 1].Length)
            {
                return "";
            }
            return _sourceRows[row - 1][column] ?? "";
        }

        public void SelectSourceRows(int firstRow, int lastRow)
        {
            if (firstRow < 1 || lastRow < firstRow)
            {
                throw new ArgumentOutOfRangeException(nameof(firstRow), $"Rows {firstRow} to {lastRow} are no selection");
            }
            _selectedSourceRows.Clear();
            for (int row = firstRow; row <= lastRow; row++)
            {
                _selectedSourceRows.Add(row);
            }
        }

        public void SelectAllSourceRows()
        {
            _selectedSourceRows.Clear();
            _selectedSourceRows.AddRange(Enumerable.Range(1, _sourceRows.Count));
        }

        public void MarkSourceRows(IEnumerable<int> rows)
        {
            _markedSourceRows.UnionWith(rows);
        }

        /// <summary>
        /// Blank names and names that are not raw-data columns are skipped.
        /// </summary>
        public void MarkRawColumns(IEnumerable<string> columns, Color color)
        {
            foreach (string column in columns)
            {
                int index = FindRawColumn(column);
                if (index >= 0)
                {
                    _markedRawColumns[_rawColumns[index]] = color;
                }
            }
        }

        /// <summary>
        /// Inserts rows so that the first becomes row number position (TableRows.Count + 1 appends).
        /// Names at or below the position move down with their rows.
        /// </summary>
        public void InsertTableRows(int position, IReadOnlyList<TableRow> rows)
        {
            if (position < 1 || position > _tableRows.Count + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(position), $"Row {position} is outside the table");
            }
            _tableRows.InsertRange(position - 1, rows);
            foreach (string name in _names.Keys.ToList())
            {
                if (_names[name] >= position)
                {
                    _names[name] += rows.Count;
                }
            }
        }

        public void AddTableRows(params TableRow[] rows)
        {
            InsertTableRows(_tableRows.Count + 1, rows);
        }

        /// <summary>
        /// Returns the name already given to that row, or a new one.
        /// </summary>
        public string AssignName(int row)
        {
            var existing = _names.FirstOrDefault(n => n.Value == row);
            if (existing.Key != null)
            {
                return existing.Key;
            }

            string name = "Row_" + row;
            for (int i = 1; _names.ContainsKey(name); i++)
            {
                name = "Row_" + row + "_" + i;
            }
            _names[name] = row;
            return name;
        }

        public int GetNamedRow(string name)
        {
            if (name == null || !_names.TryGetValue(name, out int row))
            {
                throw new KeyNotFoundException($"There is no name '{name}' in the workbook");
            }
            return row;
        }
    }
}
