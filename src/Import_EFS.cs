/*
 * Turns a block of rows selected from an EFS-format listing into one question skeleton. Read loads
 * the suffix marker, the column positions and two optional numeric settings. Import takes the
 * question name from the first row and splits the remaining rows into blocks, each starting at a
 * row with a raw-data reference. It then picks the open, regular or battery builder from the
 * number and size of those blocks. The battery builder may attach a multiple-response range and
 * counted value, and may switch the type to Multiple, depending on the two optional settings and
 * on checks by the engine's Tabulation.
 */
using Teldetix.Contracts.Questions;
using Teldetix.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Teldetix.Ntable.MainWizard
{
    public class Import_EFS : Import_Base
    {
        #region Const
        /// <summary>
        /// Its value marks where the kept part of the question name ends.
        /// </summary>
        const string SuffixStr = "QuestionNameStartOfSuffixToIgnore";
        const string RawDataStr = "RawdataReferenceColumn";
        const string CodeStr = "CodeColumn";
        const string LabelStr = "LabelColumn";
        const string Multiple_ValueToIgnoreStr = "Multiple_ValueToIgnore";
        const string Multiple_ValueToCountStr = "Multiple_ValueToCount";

        public const OriginFormat Format = OriginFormat.EFS;
        const int MaxColumn = 10;
        #endregion

        public Import_EFS(IMainWizardEngine mainWizardEngine) : base(mainWizardEngine) { }

        #region Parameters
        string Suffix { get; set; }
        int RawDataColumn { get; set; }
        int CodeColumn { get; set; }
        int LabelColumn { get; set; }
        /// <summary>
        /// Stay null on a new instance unless the setting is present and parses as a number.
        /// </summary>
        double? Multiple_ValueToIgnore { get; set; }
        double? Multiple_ValueToCount { get; set; }
        #endregion

        protected override void Read()
        {
            var ImportParameters = _mainWizardEngine.SourceSettings.GetImportTypeParams(Format);

            Suffix = ImportParameters[SuffixStr];
            RawDataColumn = ImportParameters[RawDataStr].ColumnNumber();
            CodeColumn = ImportParameters[CodeStr].ColumnNumber();
            LabelColumn = ImportParameters[LabelStr].ColumnNumber();

            // Parsed with double.TryParse under the current culture; a missing key or unparsable
            // text leaves the property unchanged.
            double numericI;
            if (ImportParameters.ContainsKey(Multiple_ValueToIgnoreStr) &&
                double.TryParse(ImportParameters[Multiple_ValueToIgnoreStr], out numericI))
                Multiple_ValueToIgnore = numericI;

            double numericC;
            if (ImportParameters.ContainsKey(Multiple_ValueToCountStr) &&
                double.TryParse(ImportParameters[Multiple_ValueToCountStr], out numericC))
                Multiple_ValueToCount = numericC;
        }

        /// <summary>
        /// Returns a one-element array with the given or new skeleton, or null after warning that
        /// too many rows were selected. A selection with one non-empty row only gets its question
        /// text.
        /// </summary>
        public override QuestionSkeleton[] Import(QuestionSkeleton skeleton = null)
        {
            #region Fetch Data

            if (skeleton == null) skeleton = new QuestionSkeleton();
            List<Tuple<int, string[]>> selection;
            try
            {
                selection = _mainWizardEngine.GetSelection(MaxColumn, new int[] { LabelColumn }, false);

                TrimEmptyRowsFromStartAndEnd(selection);
                _mainWizardEngine.MarkImportedQuestions(selection.Select(r => r.Item1).ToArray());
            }
            catch (TooMuchRowsAreSelectedException ex)
            {
                MessageBox.Show(ex.Message, "Selection Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
            #endregion

            #region Delete Empty rows
            selection = selection.Where(r => !IsRowEmpty(r.Item2)).ToList();
            #endregion

            if (selection.Count > 0)
            {
                #region Question
                // The first row is the question-name row, and SplitToBlocks leaves it out of every
                // block.
                skeleton.QuestionText.Text = GetName(selection[0].Item2);
                #endregion

                #region Type
                if (selection.Count > 1)
                {
                    // One block of one row gives open, one longer block gives regular, and several
                    // blocks go to the battery builder. If no row after the first has a raw-data
                    // reference, there are no blocks and only the question text is set.
                    var blocks = SplitToBlocks(selection.Select(r => r.Item2).ToList(), RawDataColumn);
                    if (blocks.Count > 0)
                    {
                        if (blocks.Count == 1)
                        {
                            if (blocks[0].Count == 1) ImportOpenProc(blocks, skeleton);
                            else ImportRegularProc(blocks, skeleton);
                        }
                        else if (blocks.Count > 1) ImportBatteryMultipleProc(blocks, skeleton);
                    }
                }
                #endregion
            }

            return new QuestionSkeleton[] { skeleton };
        }

        /// <summary>
        /// Creates one query entry named after the block's reference row and uses the block's
        /// remaining rows as values.
        /// </summary>
        void ImportRegularProc(List<List<string[]>> blocks, QuestionSkeleton skeleton)
        {
            #region Type = Regular
            var query = new QuerySkeleton
            {
                Type = QuestionTypesEnum.Regular,
            };

            query.Entries.Add(new QuerySkeleton.Entry
            {
                Column = { Text = blocks[0][0][RawDataColumn] },
            });

            skeleton.Query = query;
            #endregion

            #region Values
            FillValues(blocks[0], skeleton.Values);
            #endregion
        }

        /// <summary>
        /// Adds one battery item per block, named from the first row's raw-data cell and labelled
        /// with its label cell, and takes the values from the first block only.
        /// </summary>
        void ImportBatteryMultipleProc(List<List<string[]>> blocks, QuestionSkeleton skeleton)
        {
            #region Type =Battery, Query, Values
            var query = new QuerySkeleton
            {
                Type = QuestionTypesEnum.Battery,
            };

            foreach (var block in blocks)
            {
                query.Entries.Add(new QuerySkeleton.Entry
                {
                    Column = { Text = block[0][RawDataColumn] },
                    Text = { Text = block[0][LabelColumn] },
                });
            }

            skeleton.Query = query;

            FillValues(blocks[0], skeleton.Values);
            #endregion

            #region Suggest to third as Multiple if possible
            // Only value lists of at most two entries go on to the multiple-response handling.
            if (skeleton.Values.Entries.Count > 2) return;

            // Equal ignore and count settings end the handling here; two nulls do not.
            if (Multiple_ValueToIgnore != null && Multiple_ValueToIgnore == Multiple_ValueToCount) return;


            // Each code becomes a one-value range: codes 0 and 1 give "0 to 0" and "1 to 1". If
            // GetMinMaxRange throws on them, minMaxRange stays null.
            var ranges = skeleton.Values.Entries.Select(e => e.Code + " to " + e.Code).ToArray();
            string minMaxRange = null;
            try
            {
                minMaxRange = _mainWizardEngine.Tabulation.GetMinMaxRange(ranges, null, null);
            }
            catch { }

            if (Multiple_ValueToCount == null)
            {
                if (Multiple_ValueToIgnore == null)
                {
                    // With neither setting, the range is stored as is, possibly null, and the type
                    // stays Battery.
                    skeleton.Query.Range_Multiple = new FieldSkeleton { Text = minMaxRange };
                }
                else
                {
                    try
                    {
                        // The result is discarded; whether the call throws decides whether the
                        // range is stored.
                        _mainWizardEngine.Tabulation.GetMinMaxRange(new[] { minMaxRange }, Multiple_ValueToIgnore, Multiple_ValueToIgnore);
                        skeleton.Query.Range_Multiple = new FieldSkeleton { Text = minMaxRange };
                    }
                    catch { }
                }
            }
            else
            {
                if (Multiple_ValueToIgnore == null)
                {
                    try
                    {
                        // Runs the same check with the counted value; if it passes, the range and
                        // the counted value are stored together.
                        _mainWizardEngine.Tabulation.GetMinMaxRange(new[] { minMaxRange }, Multiple_ValueToCount, Multiple_ValueToCount);

                        skeleton.Query.Range_Multiple = new FieldSkeleton { Text = minMaxRange };
                        skeleton.Query.ValueToCount_Multiple = new FieldSkeleton { Text = Multiple_ValueToCount.ToString() };
                    }
                    catch // Odd range.
                    {
                    }
                }
                else
                {
                    try
                    {
                        var range = "";
                        // Orders the two settings from low to high, so ignore 0 and count 1 give
                        // "0 to 1" for comparison with the codes' range.
                        if (Multiple_ValueToCount > Multiple_ValueToIgnore) range += Multiple_ValueToIgnore + " to " + Multiple_ValueToCount;
                        else range += Multiple_ValueToCount + " to " + Multiple_ValueToIgnore;


                        // Only this branch changes the type, to Multiple, and only when
                        // AreRangesEqual reports the two ranges equal. Any exception leaves the
                        // battery as built.
                        if (_mainWizardEngine.Tabulation.AreRangesEqual(minMaxRange, range))
                        {
                            skeleton.Query.Range_Multiple = new FieldSkeleton { Text = minMaxRange };
                            skeleton.Query.ValueToCount_Multiple = new FieldSkeleton { Text = Multiple_ValueToCount.ToString() };
                            skeleton.Query.Type = QuestionTypesEnum.Multiple;
                        }
                    }
                    catch // Odd range.
                    {
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Skips the block's first row, which carries the variable reference, and maps each later
        /// row's code and label to a value.
        /// </summary>
        void FillValues(List<string[]> block, ValuesSkeleton skeleton)
        {
            // A block holding only its reference row leaves the existing values untouched instead
            // of clearing them.
            if (block.Count > 1) // Min 1 row for values.
            {
                skeleton.Entries.Clear();
                for (int i = 1; i < block.Count; i++)
                {
                    skeleton.Entries.Add(new ValuesSkeleton.Entry
                    {
                        Code = block[i][CodeColumn],
                        Text = { Text = block[i][LabelColumn] },
                    });
                }
            }
        }

        /// <summary>
        /// Adds one entry per block, named by its raw-data reference, and fills no values.
        /// </summary>
        void ImportOpenProc(List<List<string[]>> blocks, QuestionSkeleton skeleton)
        {
            var query = new QuerySkeleton
            {
                Type = QuestionTypesEnum.Open,
            };

            foreach (var block in blocks)
            {
                query.Entries.Add(new QuerySkeleton.Entry
                {
                    Column = { Text = block[0][RawDataColumn] },
                });
            }

            skeleton.Query = query;
        }

        static bool IsRowEmpty(string[] row)
        {
            return row.All(string.IsNullOrWhiteSpace);
        }

        /// <summary>
        /// Keeps the text of the first non-blank cell before the first occurrence of Suffix,
        /// trimmed; with suffix " - ", the cell "Q3 Age - please" gives "Q3 Age". A cell without
        /// Suffix is kept whole.
        /// </summary>
        string GetName(string[] row)
        {
            return row.FirstOrDefault(c => !c.IsNullOrWhiteSpace())?.Split(new string[] { Suffix }, StringSplitOptions.None)[0].Trim();
        }

        /// <summary>
        /// Skips row 0, starts a new block at each row whose raw-data cell is filled, and appends
        /// the following rows to it; rows before the first filled cell are dropped. For example,
        /// rows name, Q1, code, code, Q2, code give the blocks [Q1, code, code] and [Q2, code].
        /// </summary>
        static List<List<string[]>> SplitToBlocks(List<string[]> selection, int rawDataColumn)
        {
            List<List<string[]>> blocks = new List<List<string[]>>();
            List<string[]> block = null;

            for (int i = 1; i < selection.Count; i++)
            {
                if (!selection[i][rawDataColumn].IsNullOrWhiteSpace())
                {
                    if (block != null) blocks.Add(block);
                    block = new List<string[]>();
                }

                block?.Add(selection[i]);
            }

            // Stores the last block, which the loop only closes when another block starts.
            if (block != null) blocks.Add(block);

            return blocks;
        }
    }
}
