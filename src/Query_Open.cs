/*
 * Models a wizard question that matches one value range against several chosen columns at once,
 * and reports the matched total and the cells it covers. Edits to the selected columns, the range
 * field or the restriction all lead to CheckCalcAbilityAndCalc. That method decides CanCalculate,
 * asks the engine's Tabulation for the total kept in Abs, and raises RecalculationRequired. The
 * _inited flag gates every handler, so constructors can load values without starting a
 * calculation. Skeleton writes the current state back into a cached QuerySkeleton and returns a
 * clone of it.
 */
using Teldetix;
using Teldetix.Contracts.Questions;
using System;
using System.Linq;

namespace Teldetix.Ntable.MainWizard
{
    class Query_Open : Query_Base, IQuery
    {
        /// <summary>
        /// Builds the status tree first, so that the range and column sub-statuses feed
        /// MainDataStatus. The handlers check _inited, which this constructor sets only at its very
        /// end.
        /// </summary>
        public Query_Open(IMainWizardEngine mainWizardEngine) : base(mainWizardEngine)
        {
            SelectedColumnsDataStatus = new DataStatus();
            MainDataStatus.AddSubStatus(SelectedColumnsDataStatus);

            AbsMatchingDataStatus = new DataStatus();
            MainDataStatus.AddSubStatus(AbsMatchingDataStatus);
            
            Range = new SmartTextField
            {
                ErrorIfEmpty = true,
                WarningIfAutoFill = true,
            };
            Range.ValueChanged += Range_ValueChanged;
            MainDataStatus.AddSubStatus(Range.MainDataStatus);

            RawDataColumns = _mainWizardEngine.RawDataColumns;

            // Runs while _inited is still unset, so an auto-filled value is not checked or
            // calculated yet.
            FillRangeIfNeed(null);

            // No columns are selected at this point, so the question starts in an error state
            // until columns are chosen.
            SelectedColumnsDataStatus.Status = DataStatus.StatusTypes.Error;
            SelectedColumnsDataStatus.Message = "Please, choose columns";

            _inited = true;   
        }

        /// <summary>
        /// The chained constructor has already set _inited, so it is cleared here. Otherwise the
        /// SelectedColumns setter and the Range handlers would start calculations halfway through
        /// loading.
        /// </summary>
        public Query_Open(IMainWizardEngine mainWizardEngine, Teldetix.Contracts.Questions.QuerySkeleton skeleton, bool recalculate = true) : this(mainWizardEngine)
        {
            _inited = false;
            SelectedColumns = skeleton.Entries.Select(e => e.Column.Text).ToArray();
            Range.LoadFromSkeleton(skeleton.Range_Open);
            Restriction.Query.SetValue = skeleton.Restriction;
            // Keeps a clone of the skeleton so that the Skeleton getter can write into it later
            // and keep any entry data this class does not manage.
            _skeleton = skeleton.Clone();
            _inited = true;
            if (recalculate)
                Recalculate();
        }

        private Teldetix.Contracts.Questions.QuerySkeleton _skeleton;

        /// <summary>
        /// Reuses the cached skeleton and resizes Entries to match SelectedColumns. Example: 3
        /// cached entries and 2 selected columns give entries 0 and 1 new Column texts, and the
        /// list is then cut to 2. The other fields of the reused entries stay as they were.
        /// </summary>
        public override Teldetix.Contracts.Questions.QuerySkeleton Skeleton
        {
            get
            {
                if (_skeleton == null)
                    _skeleton = new Teldetix.Contracts.Questions.QuerySkeleton();

                for (int c = 0; c < SelectedColumns.Length; c++)
                {
                    if (_skeleton.Entries.Count <= c)
                        _skeleton.Entries.Add(new Teldetix.Contracts.Questions.QuerySkeleton.Entry());
                    _skeleton.Entries[c].Column = new Contracts.Questions.FieldSkeleton { Text = SelectedColumns[c] };
                }
                if (_skeleton.Entries.Count > SelectedColumns.Length)
                    _skeleton.Entries = _skeleton.Entries.Take(SelectedColumns.Length).ToList();
                _skeleton.Range_Open = Range.Skeleton;
                _skeleton.Restriction = Restriction.Query.Value;
                _skeleton.Type = Teldetix.Contracts.Questions.QuestionTypesEnum.MultipleColumnsMatching;

                // Returns a clone rather than the cached instance, which later calls keep
                // changing.
                return _skeleton.Clone();
            }
        }

        /// <summary>
        /// Refreshes the restriction check and the column list, then reuses Range_ValueChanged to
        /// check the range and recalculate.
        /// </summary>
        public sealed override void Recalculate()
        {
            if (!_inited) return;
            Restriction.CheckRestriction();
            RawDataColumns = _mainWizardEngine.RawDataColumns; // if raw data is lost, some columowns columns may appear. we don't need them.
                                                                  // moreover, assigning Skeleton with nonexistent columns leads to CorruptSurveyOperation
            Range_ValueChanged(Range.Value);
        }        

        /// <summary>
        /// Reacts to restriction edits: it checks the restriction again and then recalculates.
        /// </summary>
        protected override void Restriction_QueryChanged(string newValue)
        {
            if (!_inited) return;
            Restriction.CheckRestriction();
            CheckCalcAbilityAndCalc();
        }

        string[] _selectedColumns;
        public string[] SelectedColumns
        {
            // Never returns null: a null backing field is replaced by an empty array, so Length
            // and Select stay usable.
            get { return _selectedColumns ?? (_selectedColumns = new string[] { }); }
            set
            {
                _selectedColumns = value;
                // The change is announced even while loading. Engine selection and recalculation
                // happen only after _inited is set.
                NotifyPropertyChanged(nameof(SelectedColumns));
                if (!_inited) return;                

                SelectColumnsInExcel();
                CheckCalcAbilityAndCalc();
            }
        }

        public DataStatus SelectedColumnsDataStatus { get; }

        void SelectColumnsInExcel()
        {
            // Passes a copy of the selection to the engine.
            _mainWizardEngine.SelectColumns(SelectedColumns.ToArray());
        }

        /// <summary>
        /// Resets the Abs-matching status to Notice. It then sets the column status, derives
        /// CanCalculate and clears the cell cache. When calculation is possible it recomputes Abs
        /// from the range: an empty range gives null, and a failing Calculate marks the range
        /// incorrect with the exception message.
        /// </summary>
        void CheckCalcAbilityAndCalc()
        {
            if (!_inited) return;
            AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Notice;


            bool hasColumns = true;
            if (SelectedColumns.Length > 0)
                SelectedColumnsDataStatus.Status = DataStatus.StatusTypes.Notice;
            else {
                SelectedColumnsDataStatus.Status = DataStatus.StatusTypes.Error;
                SelectedColumnsDataStatus.Message = "Please, choose columns";
                hasColumns = false;
            }

            //because it's open question the emptiness of it's self has no sence
            CanCalculate = hasColumns && !Restriction.Query.IsIncorrect;

            // Marks the cached cell locations as stale, so that LocationsOfAllCells finds them
            // again on next read.
            _locationsOfAllCells = null;

            if (CanCalculate)
            {
                if (!Range.IsEmpty)
                {
                    try
                    {
                        Abs = Calculate(Range.Value).Result1;
                        Range.IsIncorrect = false;
                    }
                    catch (Exception e)
                    {
                        Range.IsIncorrect = true;
                        Range.DataStatus.Message = e.Message;
                        Abs = null;
                    }
                }
                else
                    Abs = null;
                // Raised here on every successful pass. The CanCalculate setter raises it as well,
                // but only when the value actually changes.
                RecalculationRequired?.Invoke();
            }
        }

        /// <summary>
        /// Count total value for ranges
        /// Compare it with Abs
        /// </summary>
        /// <param name="ranges"></param>
        /// <param name="total"></param>
        /// <returns>True if total matches Abs, false otherwise</returns>
        public bool CheckTotal(string[] ranges, out double? total)
        {
            // Sums Calculate over each range, and ranges that throw add nothing. Example: Abs 120
            // with range totals 70 and 50 gives 120, a difference under 1e-8, so the status is
            // Notice and the result true. A null Abs gives Error and false. When nothing can be
            // calculated, total is null and the result is true.
            if (CanCalculate)
            {
                total = 0.0;
                foreach (var r in ranges)
                    try { total += Calculate(r).Result1; }
                    catch { }
                if (Abs == null)
                    AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Error;
                else
                {
                    if (Math.Abs(Abs.Value - total.Value) < 1e-8)
                    {
                        AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Notice;
                        return true;
                    }
                    else
                        AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Error;
                }

                return false;
            }
            else
                AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Notice;

            total = null;
            return true;
        }

        public string Query
        {
            get
            {
                // Joins every selected column with OR. Example: columns A and B give "A(#1) OR
                // B(#1)". No columns give an empty string.
                return string.Join(" OR ", SelectedColumns.Select(c => $"{c}(#1)").ToArray());
            }
        }

        public void FillRangeIfNeed(string[] ranges)
        {
            // Writes a fixed range only when the field is in auto-fill mode. The ranges argument
            // is not read.
            if (Range.AutoFill)
                Range.SetValue = "1 to 99";
        }

        volatile string[] _rawDataColumns;
        public string[] RawDataColumns
        {
            get { return _rawDataColumns; }
            private set
            {
                _rawDataColumns = value;
                NotifyPropertyChanged(nameof(RawDataColumns));
            }
        }

        public SmartTextField Range { get; }
        /// <summary>
        /// Uses Tabulation.CheckRange to check the range: an exception marks the field incorrect
        /// and shows its message. The calculation step runs whatever the result of the check.
        /// </summary>
        void Range_ValueChanged(string newValue)
        {
            if (!_inited) return;
            try
            {
                _mainWizardEngine.Tabulation.CheckRange(newValue);
                Range.IsIncorrect = false;
            }
            catch (Exception e)
            {
                Range.IsIncorrect = true;
                Range.DataStatus.Message = e.Message;
            }
            CheckCalcAbilityAndCalc();
        }

        double? _abs;
        public double? Abs
        {
            get
            {
                return _abs;
            }
            private set
            {
                // Nullable comparison: null to null counts as equal, so there is no notification
                // then.
                if (Abs != value)
                {
                    _abs = value;
                    NotifyPropertyChanged(nameof(Abs));
                }
            }
        }

        public event Action RecalculationRequired;

        public void SelectCells()
        {
            if (CanCalculate)
                _mainWizardEngine.SelectCells(LocationsOfAllCells);
        }

        /// <summary>
        /// Returns null when calculation is not possible. Callers that read Result1 must call it
        /// only when CanCalculate is true, or inside a try.
        /// </summary>
        public ITabulationResult Calculate(string range, TabulationType type = TabulationType.Sectors)
        {
            if (!CanCalculate) return null;
            var restriction = Restriction.Query.IsEmpty ? null : Restriction.Query.Value;
            return _mainWizardEngine.Tabulation.Calculate(Query, range, restriction, type);
        }
        public RowCol[] FindCells(string range)
        {
            if (!CanCalculate) return null;
            var restriction = Restriction.Query.IsEmpty ? null : Restriction.Query.Value;
            return _mainWizardEngine.Tabulation.FindCells(Query, range, restriction);
        }

        volatile bool _canCalculate;

        public bool CanCalculate
        {
            // Reports false while _inited is unset, so Calculate and FindCells stay inert during
            // loading.
            get { return _canCalculate && _inited; }
            private set
            {
                if (_canCalculate != value)
                {
                    _canCalculate = value;
                    _locationsOfAllCells = null;
                    // Losing the ability to calculate clears Abs and resets the matching status,
                    // so a stale total is never shown.
                    if (!value)
                    {
                        Abs = null;
                        AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Notice;
                    }
                    RecalculationRequired?.Invoke();
                }
            }
        }

        RowCol[] _locationsOfAllCells;

        /// <summary>
        /// Lazy cache: null means stale. Cells are looked up only when Abs is non-null and
        /// non-zero. Otherwise, or if the lookup throws, an empty array is cached.
        /// </summary>
        public RowCol[] LocationsOfAllCells
        {
            get
            {
                if (_locationsOfAllCells == null)
                    if (Abs != null && Abs != 0)
                    {
                        try { _locationsOfAllCells = FindCells(Range.Value); }
                        catch { _locationsOfAllCells = new RowCol[0]; }
                    }
                    else
                        _locationsOfAllCells = new RowCol[0];
                return _locationsOfAllCells;
            }
        }

        public DataStatus AbsMatchingDataStatus { get; }

        public string GetRange()
        {
            return Range.Value;
        }

        /// <summary>
        /// Only the range field has warnings to skip in this question type.
        /// </summary>
        public override void SkipWarnings()
        {
            Range.SkipWarnings();
        }

        public string[] Columns
        {
            get
            {
                // Returns a copy, so callers cannot change the selection through it.
                return SelectedColumns.ToArray();
            }
        }

        public string RestrictionText
        {
            get
            {
                return Restriction.Query.Value;
            }
        }
    }
}
