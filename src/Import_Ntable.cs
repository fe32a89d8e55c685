/*
 * Imports questionnaire questions from a table selection of up to five columns. Selected rows are
 * grouped into one RawQuestion for each row whose content column holds QUESTION. Each group is
 * split into its main row, a VARIABLES section and a VALUES section, and is then turned into a
 * QuestionSkeleton. Import drives this flow and passes the table row numbers it used back to the
 * engine for marking. Read loads two optional numbers from the source settings, and
 * SplitToQuestions copies them into every RawQuestion, where they steer the range chosen for
 * Multiple questions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teldetix.Contracts.Questions;

namespace Teldetix.Ntable.MainWizard
{
    public class Import_Ntable : Import_Base
    {
        /// <summary>
        /// Passed to GetSelection. Row arrays are indexed up to TypeRangeColumn (5), so a
        /// stand-alone row built here needs MaxColumn + 1 = 6 cells.
        /// </summary>
        const int MaxColumn = 5;

        /// <summary>
        /// Key that Read uses to fetch this importer's parameters from the source settings.
        /// </summary>
        public const OriginFormat Format = OriginFormat.Ntable;

        /// <summary>
        /// Keys that Read looks up in the import parameter dictionary; their values are parsed as
        /// doubles.
        /// </summary>
        private const string Multiple_ValueToIgnoreStr = "Multiple_ValueToIgnore";
        private const string Multiple_ValueToCountStr = "Multiple_ValueToCount";

        public Import_Ntable(IMainWizardEngine mainWizardEngine) : base(mainWizardEngine) { }



        /// <summary>
        /// Without a skeleton, every question found is converted and the rows of all of them are
        /// marked. With a skeleton, only the first question is written into it and only its rows
        /// are marked; later questions are ignored. An empty selection with a skeleton yields an
        /// empty array.
        /// </summary>
        public override QuestionSkeleton[] Import(QuestionSkeleton skeleton = null)
        {
            var rows = _mainWizardEngine.GetSelection(MaxColumn);

            var questions = SplitToQuestions(rows);


            if (skeleton == null)
            {
                List<int> excelRowsToMark = new List<int>();

                // ExcelRowsToMark holds Item1 of each parsed row, which is the table row number
                // handed to the engine for marking.
                foreach (var rq in questions) excelRowsToMark.AddRange(rq.ExcelRowsToMark);

                _mainWizardEngine.MarkImportedQuestions(excelRowsToMark.ToArray());
                return questions.Select(rq => rq.GetSkeleton()).ToArray();
            }
            else
            {
                if (questions.Count > 0)
                {
                    _mainWizardEngine.MarkImportedQuestions(questions.First().ExcelRowsToMark);
                    return new QuestionSkeleton[1] { questions.First().GetSkeleton(skeleton) };
                }
                else
                {
                    return new QuestionSkeleton[0];
                }
            }
        }




        /// <summary>
        /// Marker values compared with the content column (index 2). QUESTION opens a new question,
        /// and VARIABLES and VALUES switch the section that the following rows go into.
        /// </summary>
        private const string QuestionKeyword = "QUESTION";
        private const string VariablesKeyword = "VARIABLES";
        private const string ValuesKeyword = "VALUES";


        /// <summary>
        /// Indexes into each row's cell array. Reference holds the question number, variable column
        /// or value code. Text holds the wording. TypeRange holds the type on the QUESTION row and
        /// a range on other rows.
        /// </summary>
        private const int ContentColumn = 2;
        private const int ReferenceColumn = 3;
        private const int TextColumn = 4;
        private const int TypeRangeColumn = 5;



        /// <summary>
        /// Rows before the first QUESTION row belong to no group and are dropped. Each QUESTION row
        /// closes the current group and starts a new one that includes the QUESTION row itself, so
        /// every group begins with it. Example: rows QUESTION, VARIABLES, x, QUESTION, VALUES give
        /// two groups, one of three rows and one of two.
        /// </summary>
        private List<RawQuestion> SplitToQuestions(List<Tuple<int, string[]>> rows)
        {
            List<RawQuestion> result = new List<RawQuestion>();

            List<Tuple<int, string[]>> currentRawQuestion = null;

            foreach (var row in rows)
            {
                if (row.Item2[ContentColumn] == QuestionKeyword)
                {
                    if (currentRawQuestion != null)
                    {
                        // Each RawQuestion copies the two settings when it is created, so values
                        // set afterwards do not reach questions already built.
                        RawQuestion rq = new RawQuestion(_mainWizardEngine) { Multiple_ValueToCount = Multiple_ValueToCount, Multiple_ValueToIgnore = Multiple_ValueToIgnore };
                        rq.SetRows(currentRawQuestion);
                        
                        result.Add(rq);
                    }

                    currentRawQuestion = new List<Tuple<int, string[]>>();
                }

                if (currentRawQuestion != null)
                    currentRawQuestion.Add(row);
            }


            // The final group is closed after the loop, and only this group goes through the extra
            // end handling below.
            if (currentRawQuestion != null)
            {
                RawQuestion rq = new RawQuestion(_mainWizardEngine)
                {
                    Multiple_ValueToCount = Multiple_ValueToCount,
                    Multiple_ValueToIgnore = Multiple_ValueToIgnore
                };

                // The return value is not used here; SetRows calls the same helper again and uses
                // its result.
                Import_Base.TrimEmptyRowsFromStartAndEnd(currentRawQuestion);

                
                
                // If the last row of the final group has "* - " in cell 1, that row is dropped
                // before parsing. Groups closed inside the loop never get this check. The length
                // test keeps a one-cell row from failing on index 1.
                var lastRow = currentRawQuestion.LastOrDefault();
                if (lastRow != null && lastRow.Item2.Length > 1 && lastRow.Item2[1] == "* - ")
                {
                    currentRawQuestion.Remove(lastRow);
                }

                rq.SetRows(currentRawQuestion);
                result.Add(rq);
            }

            return result;
        }

        /// <summary>
        /// Set by Read only when the setting exists and parses. Null means absent, which
        /// SetRangeForMultipleIfNeed treats as a separate case.
        /// </summary>
        private double? Multiple_ValueToIgnore { get; set; }
        private double? Multiple_ValueToCount { get; set; }







        /// <summary>
        /// Holds one question's rows and turns them into a QuestionSkeleton. SetRows must run
        /// before GetSkeleton, because SetRows fills MainSection, Variables and Values.
        /// </summary>
        private class RawQuestion
        {
            private readonly IMainWizardEngine _mainWizardEngine;


            /// <summary>
            /// Cell arrays of the group in table order, without their row numbers.
            /// </summary>
            private List<string[]> _rows;

            public RawQuestion(IMainWizardEngine mainWizardEngine)
            {
                _mainWizardEngine = mainWizardEngine;
            }

            public double? Multiple_ValueToIgnore { get; set; }
            public double? Multiple_ValueToCount { get; set; }

            /// <summary>
            /// Parses the rows returned by TrimEmptyRowsFromStartAndEnd and records their row
            /// numbers in ExcelRowsToMark. As a result, marking covers exactly the rows that were
            /// parsed.
            /// </summary>
            public void SetRows(List<Tuple<int, string[]>> rows)
            {
                var result = Import_Base.TrimEmptyRowsFromStartAndEnd(rows);

                
                _rows = result.Select(r => r.Item2).ToList();
                

                ParseToSections();


                
                ExcelRowsToMark = result.Select(r => r.Item1).ToArray();
            }

            public int[] ExcelRowsToMark { get; set; }

            /// <summary>
            /// A row whose content is VARIABLES or VALUES switches the mode and is itself added to
            /// that list. So Variables[0] is the VARIABLES row when one exists, and Values begins
            /// with the VALUES row. Rows that come before either keyword, other than the QUESTION
            /// row, go into neither list.
            /// </summary>
            private void ParseToSections()
            {
                Variables = new List<string[]>();
                Values = new List<string[]>();

                bool isInVariablesSection = false;
                bool isInValuesSection = false;

                foreach (var row in _rows)
                {
                    // The QUESTION row becomes MainSection and never enters either list; if there
                    // are several, the last one wins.
                    if (row[ContentColumn] == QuestionKeyword)
                    {
                        MainSection = row;

                        
                    }
                    else
                    {
                        if (row[ContentColumn] == VariablesKeyword)
                        {
                            isInVariablesSection = true;
                            isInValuesSection = false;
                        }
                        else if (row[ContentColumn] == ValuesKeyword)
                        {
                            isInVariablesSection = false;
                            isInValuesSection = true;
                        }

                        if (isInVariablesSection)
                            Variables.Add(row);
                        else if (isInValuesSection)
                            Values.Add(row);
                    }
                }

                // GetSkeleton reads Variables[0] for every type. When no VARIABLES row exists, a
                // row of six null cells stands in, which gives a null range and one empty query
                // entry.
                if (Variables.Count < 1)
                {
                    // Подставить пустую строку
                    Variables.Add(new string[MaxColumn + 1]);
                }
            }

            public string[] MainSection { get; private set; }
            public List<string[]> Variables { get; private set; }
            public List<string[]> Values { get; private set; }




            /// <summary>
            /// Values of the QUESTION row's type cell that select the question type. Matching is
            /// exact and case-sensitive, and any other value gives NotDefined.
            /// </summary>
            private const string SingleKeyword = "Single";
            private const string QuantityKeyword = "Quantity";
            private const string MultipleKeyword = "Multiple";
            private const string MatrixKeyword = "Matrix";
            private const string OpenKeyword = "Open";

            /// <summary>
            /// Fills the given skeleton, or a new one, from MainSection, Variables and Values. A
            /// question number of "[...]" becomes empty. A question text of "[...]" is kept and
            /// flagged as auto-filled with a warning. The range for each type comes from the
            /// TypeRange cell of Variables[0].
            /// </summary>
            public QuestionSkeleton GetSkeleton(QuestionSkeleton skeleton = null)
            {
                if (skeleton == null)
                    skeleton = new QuestionSkeleton();

                skeleton.QuestionNumber.Text = MainSection[ReferenceColumn];
                if (skeleton.QuestionNumber.Text == "[...]")
                    skeleton.QuestionNumber.Text = string.Empty;

                skeleton.QuestionText.Text = MainSection[TextColumn];

                if (skeleton.QuestionText.Text == "[...]")
                {
                    // Если текст не заполнен, едем дальше без него
                    skeleton.QuestionText.TextIsAutoFilled = true;
                    skeleton.QuestionText.WarningIfIsAutoFilled = true;

                }
                // Query is replaced by a fresh one built from Variables, so any Query already on a
                // passed-in skeleton is discarded.
                skeleton.Query = ParseVariables();

                string type = MainSection[TypeRangeColumn];


                switch (type)
                {
                    // Single, Quantity and Matrix differ only in the type they set; their bracket
                    // handling happens after the switch.
                    case SingleKeyword:
                        skeleton.Query.Type = QuestionTypesEnum.Single;
                        skeleton.Values = ParseValues();

                        skeleton.Query.Range_Regular = new FieldSkeleton() { Text = Variables[0][TypeRangeColumn] };
                        break;

                    case QuantityKeyword:
                        skeleton.Query.Type = QuestionTypesEnum.Quantity;
                        skeleton.Values = ParseValues();

                        skeleton.Query.Range_Regular = new FieldSkeleton() { Text = Variables[0][TypeRangeColumn] };
                        break;

                    case MultipleKeyword:
                        skeleton.Query.Type = QuestionTypesEnum.Multiple;
                        skeleton.Values = ParseValues();

                        skeleton.Query.Range_Multiple = new FieldSkeleton() { Text = Variables[0][TypeRangeColumn] };

                        if (skeleton.Query.Range_Multiple != null)
                        {
                            string val = skeleton.Query.Range_Multiple.Text;

                            // A bracketed range such as "[1 to 5]" loses its outer brackets,
                            // giving "1 to 5", and keeps its auto-filled flag. A non-blank value
                            // without brackets is marked as not auto-filled. A blank value is left
                            // unchanged.
                            if (!skeleton.Query.Range_Multiple.Text.IsNullOrWhiteSpace())
                            {
                                if (val.StartsWith("[") && val.EndsWith("]"))
                                    skeleton.Query.Range_Multiple.Text = val.Trim(new char[] { '[', ']' });
                                else
                                    skeleton.Query.Range_Multiple.TextIsAutoFilled = false;
                            }
                        }

                        // Runs after the bracket handling, so a non-blank range from the table
                        // makes it return at once.
                        SetRangeForMultipleIfNeed(skeleton);


                        // Runs after SetRangeForMultipleIfNeed, so this value, marked as not
                        // auto-filled, replaces any ValueToCount_Multiple set there.
                        if (Multiple_ValueToCount != null)
                        {
                            skeleton.Query.ValueToCount_Multiple = new FieldSkeleton() { Text = Multiple_ValueToCount.Value.ToString(), TextIsAutoFilled = false };
                        }

                        break;

                    case MatrixKeyword:
                        skeleton.Query.Type = QuestionTypesEnum.Matrix;
                        skeleton.Values = ParseValues();

                        skeleton.Query.Range_Regular = new FieldSkeleton() { Text = Variables[0][TypeRangeColumn] };
                        break;

                    // Open questions take no Values and use Range_Open, with the same bracket
                    // handling as Multiple.
                    case OpenKeyword:
                        skeleton.Query.Type = QuestionTypesEnum.Open;
                        skeleton.Query.Range_Open = new FieldSkeleton() { Text = Variables[0][TypeRangeColumn] };

                        if (skeleton.Query.Range_Open != null)
                        {
                            string val = skeleton.Query.Range_Open.Text;

                            if (!skeleton.Query.Range_Open.Text.IsNullOrWhiteSpace())
                            {
                                if (val.StartsWith("[") && val.EndsWith("]"))
                                    skeleton.Query.Range_Open.Text = val.Trim(new char[] { '[', ']' });
                                else
                                    skeleton.Query.Range_Open.TextIsAutoFilled = false;
                            }
                        }

                        break;

                    // Unknown types still keep their values, but no range is assigned to them
                    // here.
                    default:
                        skeleton.Query.Type = QuestionTypesEnum.NotDefined;
                        skeleton.Values = ParseValues();
                        // Нужно возможность задать диапазон в любом случае.
                        break;
                }


                // Applies to Single, Quantity and Matrix, whose Range_Regular was set in the
                // switch, using the same bracket rule as Multiple.
                if (skeleton.Query.Range_Regular != null)
                {
                    string val = skeleton.Query.Range_Regular.Text;

                    if (!skeleton.Query.Range_Regular.Text.IsNullOrWhiteSpace())
                    {
                        if (val.StartsWith("[") && val.EndsWith("]"))
                            skeleton.Query.Range_Regular.Text = val.Trim(new char[] { '[', ']' });
                        else
                            skeleton.Query.Range_Regular.TextIsAutoFilled = false;
                    }
                }

                return skeleton;
            }

            /// <summary>
            /// Creates one entry for each Values row, including the VALUES keyword row. The
            /// reference cell becomes the code, the text cell the label, and the range cell the
            /// entry's range.
            /// </summary>
            private ValuesSkeleton ParseValues()
            {
                ValuesSkeleton vs = new ValuesSkeleton();

                foreach (var row in Values)
                {
                    ValuesSkeleton.Entry entry = new ValuesSkeleton.Entry()
                    {
                        Code = row[ReferenceColumn],
                        Text = { Text = row[TextColumn] },
                        Range = { Text = row[TypeRangeColumn] }
                    };

                    vs.Entries.Add(entry);
                }

                return vs;
            }

            private QuerySkeleton ParseVariables()
            {
                QuerySkeleton query = new QuerySkeleton();

                foreach (var row in Variables)
                {
                    QuerySkeleton.Entry entry = new QuerySkeleton.Entry()
                    {
                        Column = { Text = row[ReferenceColumn] },
                        Text = { Text = row[TextColumn] }
                    };

                    if (!entry.Column.Text.IsNullOrWhiteSpace())
                        entry.Column.TextIsAutoFilled = false;

                    query.Entries.Add(entry);
                }

                return query;
            }

            /// <summary>
            /// Sets Range_Multiple only when the table gave none. It returns without change when
            /// both settings are set and equal. Each code c becomes "c to c"; for example, codes 1,
            /// 2, 3 give "1 to 1", "2 to 2", "3 to 3". The engine's GetMinMaxRange combines them,
            /// and if that call fails, the computed range stays null.
            /// </summary>
            private void SetRangeForMultipleIfNeed(QuestionSkeleton skeleton)
            {
                if (skeleton.Query.Range_Multiple != null && !skeleton.Query.Range_Multiple.Text.IsNullOrWhiteSpace())
                    return;

                if (Multiple_ValueToIgnore != null && Multiple_ValueToIgnore == Multiple_ValueToCount)
                    return;

                string[] codes = skeleton.Values.Entries.Select(e => e.Code + " to " + e.Code).ToArray();


                string caltulationRange = null;

                try
                {
                    caltulationRange = _mainWizardEngine.Tabulation.GetMinMaxRange(codes);
                }
                catch { }



                // With neither setting present, the computed range is used as it is, even when it
                // is null.
                if (Multiple_ValueToCount == null && Multiple_ValueToIgnore == null)
                {
                    skeleton.Query.Range_Multiple = new FieldSkeleton() { Text = caltulationRange };
                }
                else if (Multiple_ValueToCount == null && Multiple_ValueToIgnore != null)
                {
                    // The result of this call is discarded. The range is assigned only if the
                    // call, with the ignore value as both bounds, does not throw.
                    try
                    {
                        _mainWizardEngine.Tabulation.GetMinMaxRange(new string[] { caltulationRange }, this.Multiple_ValueToIgnore, this.Multiple_ValueToIgnore);

                        skeleton.Query.Range_Multiple = new FieldSkeleton() { Text = caltulationRange };
                    }
                    catch { }
                }
                else if (Multiple_ValueToCount != null && Multiple_ValueToIgnore == null)
                {
                    // As above, but checks the count value, and also records that value as
                    // ValueToCount_Multiple when the check passes.
                    try
                    {
                        _mainWizardEngine.Tabulation.GetMinMaxRange(new string[] { caltulationRange }, this.Multiple_ValueToCount, this.Multiple_ValueToCount);

                        skeleton.Query.Range_Multiple = new FieldSkeleton() { Text = caltulationRange };
                        skeleton.Query.ValueToCount_Multiple = new FieldSkeleton() { Text = Multiple_ValueToCount.ToString() };
                    }
                    catch { }
                }
                else
                {
                    try
                    {

                        // Both settings are present and differ, so they form a range with the
                        // smaller value first. For example, ignore 0 with count 1, or count 0 with
                        // ignore 1, both give "0 to 1". The computed range is taken only if the
                        // engine reports it equal to this one.
                        string range = "";

                        if (Multiple_ValueToCount > Multiple_ValueToIgnore)
                        {
                            range += Multiple_ValueToIgnore + " to " + Multiple_ValueToCount;
                        }
                        else
                        {
                            range += Multiple_ValueToCount + " to " + Multiple_ValueToIgnore;
                        }



                        if (_mainWizardEngine.Tabulation.AreRangesEqual(caltulationRange, range))
                        {
                            skeleton.Query.Range_Multiple = new FieldSkeleton() { Text = caltulationRange };
                            skeleton.Query.ValueToCount_Multiple = new FieldSkeleton() { Text = Multiple_ValueToCount.ToString() };
                            skeleton.Query.Type = QuestionTypesEnum.Multiple;
                        }
                    }
                    catch { }
                }
            }
        }



        /// <summary>
        /// Loads the two Multiple settings. A missing key, or a value that double.TryParse rejects
        /// under the current culture, leaves the property as it was, so a null value stays null.
        /// </summary>
        protected override void Read()
        {
            var importTypeParams = _mainWizardEngine.SourceSettings.GetImportTypeParams(Import_Ntable.Format);

            double d;

            if (importTypeParams.ContainsKey(Multiple_ValueToIgnoreStr))
            {
                if (double.TryParse(importTypeParams[Multiple_ValueToIgnoreStr], out d))
                {
                    this.Multiple_ValueToIgnore = d;
                }


                
            }

            if (importTypeParams.ContainsKey(Multiple_ValueToCountStr))
            {
                if (double.TryParse(importTypeParams[Multiple_ValueToCountStr], out d))
                {
                    this.Multiple_ValueToCount = d;
                }

                
            }
        }
    }
}
