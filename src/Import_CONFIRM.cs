/*
 * Turns a block of rows selected from a CONFIRM-format listing into one question skeleton. Read
 * loads the column positions from the engine's source settings. Import then fetches the selection,
 * marks those rows as imported, drops blank rows and picks a builder from the Type cell of the
 * first remaining row. Each builder fills the question text and a QuerySkeleton, and the regular
 * and battery builders also fill the value list through FillValues. All of them read cells through
 * the column properties, which hold zero until Read has run.
 */
using Teldetix.Contracts.Questions;
using Teldetix.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Teldetix.Ntable.MainWizard
{
    public class Import_CONFIRM : Import_Base
    {
        #region Const
        /// <summary>
        /// Keys looked up in the CONFIRM import parameters; Read turns each value into a column
        /// index with ColumnNumber.
        /// </summary>
        const string TypeStr = "TypeColumn";
        const string VarStr = "VarColumn";
        const string TextStr = "TextColumn";
        const string ValueStr = "ValueColumn";
        const string CodeStr = "CodeColumn";
        const string FromStr = "FromColumn";
        const string ToStr = "ToColumn";

        /// <summary>
        /// Passed to GetImportTypeParams to select this importer's parameter set.
        /// </summary>
        public const OriginFormat Format = OriginFormat.CONFIRM;
        /// <summary>
        /// Column count requested from GetSelection for each row.
        /// </summary>
        const int MaxColumn = 32;
        #endregion

        public Import_CONFIRM(IMainWizardEngine mainWizardEngine) : base(mainWizardEngine) { }

        #region Parameters
        int TypeColumn { get; set; }
        int VarColumn { get; set; }
        int TextColumn { get; set; }
        int ValueColumn { get; set; }
        int CodeColumn { get; set; }
        int FromColumn { get; set; }
        int ToColumn { get; set; }
        #endregion

        /// <summary>
        /// Copies each configured column position into its property, so later changes to the
        /// settings take effect only when Read runs again.
        /// </summary>
        protected override void Read()
        {
            var ImportParameters = _mainWizardEngine.SourceSettings.GetImportTypeParams(Format);

            TypeColumn = ImportParameters[TypeStr].ColumnNumber();
            VarColumn = ImportParameters[VarStr].ColumnNumber();
            TextColumn = ImportParameters[TextStr].ColumnNumber();
            ValueColumn = ImportParameters[ValueStr].ColumnNumber();
            CodeColumn = ImportParameters[CodeStr].ColumnNumber();
            FromColumn = ImportParameters[FromStr].ColumnNumber();
            ToColumn = ImportParameters[ToStr].ColumnNumber();
        }

        /// <summary>
        /// Returns a one-element array holding the given or new skeleton, even when no type
        /// matched. It returns null only after a warning box for a too-large selection.
        /// </summary>
        public override QuestionSkeleton[] Import(QuestionSkeleton skeleton = null)
        {
            #region Fetch Data
            if (skeleton == null) skeleton = new QuestionSkeleton();
            List<Tuple<int, string[]>> selection;
            try
            {
                // Each result row pairs Item1, which is handed to MarkImportedQuestions, with its
                // cells in Item2.
                selection = _mainWizardEngine.GetSelection(MaxColumn, new int[] { ValueColumn }, false);

                TrimEmptyRowsFromStartAndEnd(selection);
                // Rows are marked after the outer blank rows are trimmed but before the inner
                // blank rows are removed, so blank rows between questions are still marked.
                _mainWizardEngine.MarkImportedQuestions(selection.Select(r => r.Item1).ToArray());
            }
            catch (TooMuchRowsAreSelectedException ex)
            {
                MessageBox.Show(ex.Message, "Selection Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
            #endregion

            #region Delete Empty rows
            // Inner blank rows are dropped so each builder can index the first row and compare
            // neighbours without blank gaps.
            selection = selection.Where(r => !IsRowEmpty(r.Item2)).ToList();
            #endregion

            if (selection.Count > 0)
            {
                #region Type
                // Type names are compared case-insensitively here. An unknown or blank type leaves
                // the skeleton as passed in. Quantity goes straight to the regular builder,
                // without the Type cut that Single applies.
                if ("Single".EqualsIC(selection[0].Item2[TypeColumn])) ImportRegularOrBatteryProc(selection.Select(r => r.Item2).ToList(), skeleton);
                else if ("Character".EqualsIC(selection[0].Item2[TypeColumn])) ImportOpenProc(selection.Select(r => r.Item2).ToList(), skeleton);
                else if ("Multiple".EqualsIC(selection[0].Item2[TypeColumn])) ImportMultipleProc(selection.Select(r => r.Item2).ToList(), skeleton);
                else if ("Quantity".EqualsIC(selection[0].Item2[TypeColumn])) ImportRegularProc(selection.Select(r => r.Item2).ToList(), skeleton);
                #endregion
            }

            return new QuestionSkeleton[] { skeleton };
        }

        /// <summary>
        /// Keeps only the leading run of rows whose Type equals the first row's, using an exact
        /// case-sensitive comparison. It then builds a regular question when all of them share one
        /// variable name and a battery otherwise: for example, Q1,Q1,Q1 gives regular and
        /// Q1,Q1,Q2,Q2 gives battery.
        /// </summary>
        void ImportRegularOrBatteryProc(List<string[]> selection, QuestionSkeleton skeleton)
        {
            var singleType = selection[0][TypeColumn];
            selection = selection.TakeWhile(r => r[TypeColumn] == singleType).ToList();
            var singleVar = selection[0][VarColumn];
            if (selection.All(r => r[VarColumn] == singleVar)) ImportRegularProc(selection, skeleton);
            else ImportBatteryProc(selection, skeleton);
        }

        void ImportRegularProc(List<string[]> selection, QuestionSkeleton skeleton)
        {
            #region Question
            // Removes the variable name from the text, then strips surrounding spaces, tabs and
            // parentheses; for example, text "(Q1) Age" with variable "Q1" becomes "() Age" and
            // then "Age".
            skeleton.QuestionText.Text = selection[0][TextColumn].Replace(selection[0][VarColumn], "").Trim(' ', '(', ')', '\t');
            #endregion

            #region Type = Regular
            var query = new QuerySkeleton
            {
                Type = QuestionTypesEnum.Regular,
            };

            query.Entries.Add(new QuerySkeleton.Entry
            {
                Column = { Text = selection[0][VarColumn] },
            });

            // A range is set only when both From and To are filled; From 1 and To 5 give the text
            // "1 to 5".
            if (!selection[0][FromColumn].IsNullOrWhiteSpace() && !selection[0][ToColumn].IsNullOrWhiteSpace())
            {
                query.Range_Regular = new FieldSkeleton
                {
                    Text = selection[0][FromColumn] + " to " + selection[0][ToColumn],
                };
            }

            skeleton.Query = query;
            #endregion

            #region Values
            FillValues(selection, skeleton.Values);
            #endregion
        }

        /// <summary>
        /// Treats the rows as consecutive groups of equal length, one group per battery item, where
        /// the length is that of the first variable's run.
        /// </summary>
        void ImportBatteryProc(List<string[]> selection, QuestionSkeleton skeleton)
        {
            skeleton.QuestionText.Text = selection[0][TextColumn].Replace(selection[0][VarColumn], "").Trim(' ', '(', ')', '\t');
            var singleVar = selection[0][VarColumn];
            // For example, rows Q2a,Q2a,Q2a,Q2b give singleCount 3.
            var singleCount = selection.TakeWhile(r => r[VarColumn] == singleVar).Count();

            var query = new QuerySkeleton
            {
                Type = QuestionTypesEnum.Battery,
            };

            // For rows A,A,B,B,C, singleCount is 2. The groups at 0 and 2 become entries, and the
            // loop stops at 4 because only one row remains. The first group is compared with
            // itself, so it is always added.
            for (int i = 0; i < selection.Count;)
            {
                // The item ends the question unless its rows repeat the first variable's value list.
                bool same = i + singleCount <= selection.Count;
                for (int j = 0; same && j < singleCount; j++)
                {
                    // A row fails only when both its value label and its code differ from the
                    // matching row of the first group; matching either one is enough.
                    if (selection[j][ValueColumn] != selection[i + j][ValueColumn] &&
                        selection[j][CodeColumn] != selection[i + j][CodeColumn])
                    {
                        same = false;
                    }
                }

                if (!same)
                {
                    break;
                }

                // Each item entry takes its variable and text from the first row of its group.
                query.Entries.Add(new QuerySkeleton.Entry
                {
                    Column = { Text = selection[i][VarColumn] },
                    Text = { Text = selection[i][TextColumn] }
                });

                i += singleCount;
            }

            skeleton.Query = query;

            // The value list comes from the first group alone, since every accepted group repeats
            // it.
            FillValues(selection.Take(singleCount).ToList(), skeleton.Values);
        }

        /// <summary>
        /// Builds an open question from the leading rows of the same Type, one query entry per row,
        /// and fills no values.
        /// </summary>
        void ImportOpenProc(List<string[]> selection, QuestionSkeleton skeleton)
        {
            var singleType = selection[0][TypeColumn];
            selection = selection.TakeWhile(r => r[TypeColumn] == singleType).ToList();

            skeleton.QuestionText.Text = selection[0][TextColumn].Replace(selection[0][VarColumn], "").Trim(' ', '(', ')', '\t');

            var query = new QuerySkeleton
            {
                Type = QuestionTypesEnum.Open,
            };
            foreach (var row in selection)
            {
                query.Entries.Add(new QuerySkeleton.Entry
                {
                    Column = { Text = row[VarColumn] },
                });
            }

            skeleton.Query = query;
        }

        /// <summary>
        /// Builds a multiple question from the leading rows whose Type equals the first row's or is
        /// "Logical" in any case. Each row becomes a query entry labelled by its Value cell, and no
        /// value list is filled.
        /// </summary>
        void ImportMultipleProc(List<string[]> selection, QuestionSkeleton skeleton)
        {
            #region Question
            var singleType = selection[0][TypeColumn];
            selection = selection.TakeWhile(r => r[TypeColumn] == singleType || "Logical".EqualsIC(r[TypeColumn])).ToList();

            skeleton.QuestionText.Text = selection[0][TextColumn].Replace(selection[0][VarColumn], "").Trim(' ', '(', ')', '\t');
            #endregion

            #region Query, Values
            var query = new QuerySkeleton
            {
                Type = QuestionTypesEnum.Multiple,
            };

            bool isMultipleIncCode = false;
            // Code suffixes are used only when the first two rows share a variable and both carry
            // a code.
            if (selection.Count > 1 && selection[0][VarColumn] == selection[1][VarColumn] &&
                !selection[0][CodeColumn].IsNullOrWhiteSpace() && !selection[1][CodeColumn].IsNullOrWhiteSpace())
                isMultipleIncCode = true;

            foreach (var row in selection)
            {
                var varText = row[VarColumn];
                // Only rows of the first variable get the suffix: "Q5" with code "3" becomes
                // "Q5_3", while rows of other variables keep their plain name.
                if (isMultipleIncCode && row[VarColumn] == selection[0][VarColumn])
                    if (!row[CodeColumn].IsNullOrWhiteSpace()) varText += "_" + row[CodeColumn];
                query.Entries.Add(new QuerySkeleton.Entry
                {
                    Column = { Text = varText },
                    Text = { Text = row[ValueColumn] },
                });
            }

            skeleton.Query = query;

            #endregion
        }

        /// <summary>
        /// Replaces any existing values with one entry per row, pairing its Code cell with its
        /// Value cell as the label.
        /// </summary>
        void FillValues(List<string[]> block, ValuesSkeleton skeleton)
        {
            skeleton.Entries.Clear();
            foreach (var row in block)
            {
                skeleton.Entries.Add(new ValuesSkeleton.Entry
                {
                    Code = row[CodeColumn],
                    Text = { Text = row[ValueColumn] },
                });
            }
        }

        /// <summary>
        /// A row counts as empty when every cell is null, empty or whitespace.
        /// </summary>
        static bool IsRowEmpty(string[] row)
        {
            return row.All(string.IsNullOrWhiteSpace);
        }
    }
}
