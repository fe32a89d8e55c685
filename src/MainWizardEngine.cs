/*
 * Declares the contracts that the wizard's grids rely on. IMainWizardEngine covers workbook
 * selection, reading and writing cells, saved questions and named rows. IQuery covers tabulating
 * ranges and checking totals, and ISourceSettings covers the import format and the colours used to
 * mark imported rows. Values is one consumer: it reads rows through the engine and asks its IQuery
 * to fill and total the ranges the user entered. It also recalculates whenever the query raises
 * RecalculationRequired.
 */
using Common.Wpf.WizardMVVM;
using Microsoft.Win32;
using Teldetix.Contracts.Questions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO.Packaging;

namespace Teldetix.Ntable.MainWizard
{
    using System.Drawing;

    /// <summary>
    /// This is a flags enum, so SubQuestionAndOverview is the bitwise union 1 | 2 = 3, and callers
    /// can test each part with a mask or HasFlag.
    /// </summary>
    [Flags]
    public enum FormulaShowState
    {
        None = 0,
        SubQuestion = 1,
        Overview = 2,
        SubQuestionAndOverview = SubQuestion | Overview
    }

    interface IImport
    {
        /// <summary>
        /// The skeleton parameter defaults to null, so callers may call Import() with no argument.
        /// </summary>
        QuestionSkeleton[] Import(QuestionSkeleton skeleton = null);
    }

    public interface IMainWizardEngine : IWizardEngine
    {
        string[] RawDataColumns{get;}

        void SelectColumns(params string[] names);

        void SelectCells(RowCol[] cells);

        List<ExcelCellStruct[]> GetValuesRowsFromExcel();

        void WriteToExcel(bool beforeSelectedQuestion, params QuestionSkeleton[] questions);
        
        ILangResource LangResource{get;}
        
        /// <summary>
        /// Both optional arguments default to "no indents kept as spaces" (null) and "row count
        /// restricted" (false).
        /// </summary>
        List<Tuple<int, string[]>> GetSelection(int lastColumn, int[] keepIndentsAsSpaces = null, bool dontRestrictCountOfRows = false);
        void MarkImportedQuestions(int[] rows);

        ISourceSettings SourceSettings
        {
            get;
        }

        string ConvertIndentsToSpaces(double indentLevel);

        ITableSettings TableSettings
        {
            get;
        }

        void SaveQuestions(string data);
        string GetSavedQuestions();

        event Action SaveQuestionsRequest;

        int CopyRowNumberFromTable();

        double? CopyCellValueFromTable(int row);

        void SelectLastRowInTable();

        void SelectRowInTable(int row);

        string AssignNameToCell(int row);

        int GetRowNumberFromNamedRange(string namedRange);

        void JumpToSourceIfCurrentProjectIsActive();

        bool IsActiveWorkbookProject
        {
            get;
        }

        bool CurrentTableIsSource
        {
            get;
        }

        void OpenSourceSettings();

        string WorkbookName
        {
            get;
        }

        event Action WorkbookNameChanged;
    }

    public interface IQuery
    {
        double? Abs
        {
            get;
        }
        
        bool CanCalculate
        {
            get;
        }
        ITabulationResult Calculate(string range, TabulationType type = TabulationType.Abs);

        RowCol[] FindCells(string range);

        /// <summary>
        /// Values attaches its recalculation to this event when its Query is assigned, and detaches
        /// it from the query it replaces.
        /// </summary>
        event Action RecalculationRequired;

        /// <summary>
        /// Values calls FillRangeIfNeed first and then calls this with its non-empty item ranges.
        /// The returned flag sets its total status to success or error, and the out value becomes
        /// its Abs.
        /// </summary>
        bool CheckTotal(string[] ranges, out double? total);

        void FillRangeIfNeed(string[] ranges);

        string GetRange();

        string[] Columns
        {
            get;
        }

        string RestrictionText
        {
            get;
        }
    }

    public interface ISourceSettings
    {
        OriginFormat GetSelectedImportType();

        Dictionary<string, string> GetImportTypeParams(OriginFormat format);

        Color ImportMarkingFontColor
        {
            get;
        }
        Color ImportMarkingBackgroundColor
        {
            get;
        }
        Color ImportMarkingBorderColor
        {
            get;
        }

        bool ImportMarkingIsFontColorEnabled
        {
            get;
        }
        bool ImportMarkingIsBackgroundColorEnabled
        {
            get;
        }
        bool ImportMarkingIsBorderColorEnabled
        {
            get;
        }
    }
}
