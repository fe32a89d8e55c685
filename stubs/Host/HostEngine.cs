// Stands in for the spreadsheet host's engine (IMainWizardEngine and IWizardEngine) that the add-in
// hands to the questions panel; it works on an in-memory workbook instead of a live spreadsheet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Teldetix.Contracts.Questions;
using Teldetix.Ntable.Errors;
using Teldetix.Ntable.MainWizard;

namespace Teldetix.Host
{
    /// <summary>
    /// Raw-data changes reach RawDataChanged at once, or, while DoNotSendRawDataColumnsChanged is
    /// set, as one event when it is cleared.
    /// </summary>
    public class HostEngine : IMainWizardEngine
    {
        public const int MaxSelectedRows = 1000;

        private readonly RawDataTabulation _tabulation;
        private bool _doNotSendRawDataChanges;
        private bool _rawDataChangePending;
        private bool _isAuthenticated;
        private string _workbookName = "Workbook";

        public HostEngine(Workbook workbook, HostSettings settings = null)
        {
            Workbook = workbook;
            Settings = settings ?? new HostSettings();
            _tabulation = new RawDataTabulation(workbook);
            workbook.RawDataChanged += OnWorkbookRawDataChanged;
        }

        /// <summary>
        /// A workbook from a raw-data CSV and a source-sheet CSV, with every source row selected.
        /// The workbook is named after the raw-data file.
        /// </summary>
        public static HostEngine FromCsvFiles(string rawDataCsvPath, string sourceSheetCsvPath, HostSettings settings = null)
        {
            var workbook = new Workbook();
            workbook.LoadRawDataCsv(File.ReadAllText(rawDataCsvPath));
            workbook.LoadSourceSheetCsv(File.ReadAllText(sourceSheetCsvPath));
            workbook.SelectAllSourceRows();
            return new HostEngine(workbook, settings)
            {
                WorkbookName = Path.GetFileNameWithoutExtension(rawDataCsvPath)
            };
        }

        public event Action RawDataChanged;

        public event Action<bool> IsAuthenticatedChanged;

        public event Action SaveQuestionsRequest;

        public event Action WorkbookNameChanged;

        public event Action SourceSettingsOpened;

        public Workbook Workbook
        {
            get;
        }

        public HostSettings Settings
        {
            get;
        }

        public ITabulation Tabulation => _tabulation;

        public bool HasValidColumn => Workbook.FindRawColumn(Workbook.ValidColumnName) >= 0;

        public bool DoNotSendRawDataColumnsChanged
        {
            get => _doNotSendRawDataChanges;
            set
            {
                _doNotSendRawDataChanges = value;
                if (!value && _rawDataChangePending)
                {
                    _rawDataChangePending = false;
                    RawDataChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// No sign-in service stands behind the stand-in: it starts signed out, and only a caller
        /// that sets it signs in.
        /// </summary>
        public bool IsAuthenticated
        {
            get => _isAuthenticated;
            set
            {
                if (_isAuthenticated != value)
                {
                    _isAuthenticated = value;
                    IsAuthenticatedChanged?.Invoke(value);
                }
            }
        }

        public string[] RawDataColumns => Workbook.RawColumns.ToArray();

        public string[] SelectedRawColumns
        {
            get; private set;
        } = new string[0];

        public RowCol[] SelectedCells
        {
            get; private set;
        } = new RowCol[0];

        public ILangResource LangResource => Settings;

        public ISourceSettings SourceSettings => Settings;

        public ITableSettings TableSettings => Settings;

        public bool IsActiveWorkbookProject
        {
            get; set;
        } = true;

        public bool CurrentTableIsSource
        {
            get; set;
        } = true;

        public string WorkbookName
        {
            get => _workbookName;
            set
            {
                if (_workbookName != value)
                {
                    _workbookName = value;
                    WorkbookNameChanged?.Invoke();
                }
            }
        }

        public void CreateValidColumn()
        {
            if (!HasValidColumn)
            {
                Workbook.AddRawColumn(Workbook.ValidColumnName, 1);
            }
        }

        public void SelectColumns(params string[] names)
        {
            SelectedRawColumns = names?.ToArray() ?? new string[0];
        }

        public void SelectCells(RowCol[] cells)
        {
            SelectedCells = cells?.ToArray() ?? new RowCol[0];
        }

        /// <summary>
        /// The selected source rows, each as at least three cells from column A on.
        /// </summary>
        public List<ExcelCellStruct[]> GetValuesRowsFromExcel()
        {
            CheckSelectionSize();

            var result = new List<ExcelCellStruct[]>();
            foreach (int row in Workbook.SelectedSourceRows)
            {
                int width = Math.Max(3, row <= Workbook.SourceRows.Count ? Workbook.SourceRows[row - 1].Length : 0);
                result.Add(Enumerable.Range(0, width).Select(c => new ExcelCellStruct { Text = Workbook.GetSourceCell(row, c) }).ToArray());
            }
            return result;
        }

        /// <summary>
        /// Each question becomes a row of number and text, then one row per value: code, label and
        /// range. With beforeSelectedQuestion the rows go before the question holding the selected
        /// table row (or before that row if it belongs to none); otherwise, or with no row selected,
        /// they go to the end.
        /// </summary>
        public void WriteToExcel(bool beforeSelectedQuestion, params QuestionSkeleton[] questions)
        {
            var rows = new List<TableRow>();
            foreach (var question in questions ?? new QuestionSkeleton[0])
            {
                rows.Add(new TableRow(true, question.QuestionNumber?.Text ?? "", question.QuestionText?.Text ?? ""));
                foreach (var entry in question.Values?.Entries ?? new List<ValuesSkeleton.Entry>())
                {
                    rows.Add(new TableRow(false, entry.Code ?? "", entry.Text?.Text ?? "", entry.Range?.Text ?? ""));
                }
            }

            int position = Workbook.TableRows.Count + 1;
            int selected = Workbook.SelectedTableRow;
            if (beforeSelectedQuestion && selected >= 1 && selected <= Workbook.TableRows.Count)
            {
                position = selected;
                while (position > 1 && !Workbook.TableRows[position - 1].StartsQuestion)
                {
                    position--;
                }
                if (!Workbook.TableRows[position - 1].StartsQuestion)
                {
                    position = selected;
                }
            }
            Workbook.InsertTableRows(position, rows);
        }

        /// <summary>
        /// Cells are texts as stored, so leading spaces are kept; the stand-in's cells carry no
        /// indent formatting of their own.
        /// </summary>
        public List<Tuple<int, string[]>> GetSelection(int lastColumn, int[] keepIndentsAsSpaces = null, bool dontRestrictCountOfRows = false)
        {
            if (!dontRestrictCountOfRows)
            {
                CheckSelectionSize();
            }

            return Workbook.SelectedSourceRows
                .Select(row => Tuple.Create(row, Enumerable.Range(0, lastColumn + 1).Select(c => Workbook.GetSourceCell(row, c)).ToArray()))
                .ToList();
        }

        public void MarkImportedQuestions(int[] rows)
        {
            Workbook.MarkSourceRows(rows ?? new int[0]);
        }

        public string ConvertIndentsToSpaces(double indentLevel)
        {
            int levels = Math.Max(0, (int)Math.Round(indentLevel));
            return new string(' ', levels * Settings.SpacesPerIndent);
        }

        public void SaveQuestions(string data)
        {
            Workbook.SavedQuestions = data;
        }

        public string GetSavedQuestions()
        {
            return Workbook.SavedQuestions;
        }

        /// <summary>
        /// What the host does before the workbook is saved: asks the panel to save its questions.
        /// </summary>
        public void SaveWorkbook()
        {
            SaveQuestionsRequest?.Invoke();
        }

        public int CopyRowNumberFromTable()
        {
            return Workbook.SelectedTableRow;
        }

        /// <summary>
        /// The number in the last filled cell of the table row; null when that cell holds no number
        /// or the row does not exist.
        /// </summary>
        public double? CopyCellValueFromTable(int row)
        {
            if (row < 1 || row > Workbook.TableRows.Count)
            {
                return null;
            }
            string last = Workbook.TableRows[row - 1].Cells.LastOrDefault(c => !string.IsNullOrWhiteSpace(c));
            return last != null && RangeSet.TryParseNumber(last.Trim(), out double value) ? value : null;
        }

        public void SelectLastRowInTable()
        {
            Workbook.SelectedTableRow = Workbook.TableRows.Count;
        }

        public void SelectRowInTable(int row)
        {
            Workbook.SelectedTableRow = row;
        }

        public string AssignNameToCell(int row)
        {
            return Workbook.AssignName(row);
        }

        public int GetRowNumberFromNamedRange(string namedRange)
        {
            return Workbook.GetNamedRow(namedRange);
        }

        public void JumpToSourceIfCurrentProjectIsActive()
        {
            if (IsActiveWorkbookProject)
            {
                CurrentTableIsSource = true;
            }
        }

        public void OpenSourceSettings()
        {
            SourceSettingsOpened?.Invoke();
        }

        private void CheckSelectionSize()
        {
            int count = Workbook.SelectedSourceRows.Count;
            if (count > MaxSelectedRows)
            {
                throw new TooMuchRowsAreSelectedException($"{count} rows are selected; select at most {MaxSelectedRows} rows.");
            }
        }

        private void OnWorkbookRawDataChanged()
        {
            if (_doNotSendRawDataChanges)
            {
                _rawDataChangePending = true;
            }
            else
            {
                RawDataChanged?.Invoke();
            }
        }
    }
}
