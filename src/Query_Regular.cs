/*
 * Models a wizard question that matches a value range against one column chosen from the engine's
 * raw data columns. Column, range and restriction edits lead to CheckCalcAbilityAndCalc, which
 * sets CanCalculate, asks Tabulation for the total stored in Abs and raises RecalculationRequired.
 * Column changes also recompute MinMax, the column's rounded data spread. RangeToolTip shows that
 * spread when the range has no other message to show. Handlers are gated by _inited so that
 * constructors can load a skeleton without calculating, and Skeleton writes the state back into a
 * cloned QuerySkeleton.
 */
using System;

namespace Teldetix.Ntable.MainWizard
{
    class Query_Regular : Query_Base, IQuery
    {
        /// <summary>
        /// Sets up the Abs-matching, range and column sub-statuses under MainDataStatus. The column
        /// choices come from the engine's raw data columns.
        /// </summary>
        public Query_Regular(IMainWizardEngine mainWizardEngine) : base(mainWizardEngine)
        {
            AbsMatchingDataStatus = new DataStatus();
            MainDataStatus.AddSubStatus(AbsMatchingDataStatus);

            Range = new SmartTextField
            {
                ErrorIfEmpty = true,
                WarningIfAutoFill = true
            };
            MainDataStatus.AddSubStatus(Range.MainDataStatus);
            Range.ValueChanged += Range_ValueChanged;

            Column = new SmartComboField
            {
                ErrorIfEmpty = true,
                PossibleValues = _mainWizardEngine.RawDataColumns
            };
            MainDataStatus.AddSubStatus(Column.MainDataStatus);
            Column.ValueChanged += Column_ValueChanged;
            // Range message changes are forwarded as RangeToolTip notifications, because the
            // tooltip is built from that message.
            Range.DataStatus.PropertyChanged += DataStatus_PropertyChanged;

            _inited = true;
        }

        public Query_Regular(IMainWizardEngine mainWizardEngine, Teldetix.Contracts.Questions.QuerySkeleton skeleton, bool recalculate = true) : this(mainWizardEngine)
        {
            // Cleared so that loading the column, range and restriction does not start the
            // handlers.
            _inited = false;
            // Only the first entry's column is loaded. An empty entry list leaves the column
            // unset.
            if (skeleton.Entries.Count > 0)
                Column.LoadFromSkeleton(skeleton.Entries[0].Column);
            Range.LoadFromSkeleton(skeleton.Range_Regular);
            Restriction.Query.SetValue = skeleton.Restriction;
            _skeleton = skeleton.Clone();
            _inited = true;
            if (recalculate)
                Recalculate();
            Range.DataStatus.PropertyChanged += DataStatus_PropertyChanged;
        }

        private void DataStatus_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Message")
                NotifyPropertyChanged(nameof(RangeToolTip));
        }

        /// <summary>
        /// Falls back to the column spread when the range message is null or "Empty argument".
        /// Example: MinMax "1 to 5" gives "Max. spread of data in this column: 1 to 5". If MinMax
        /// is null or empty, the message is returned as it is.
        /// </summary>
        public string RangeToolTip
        {
            get
            {
                var mes = Range.DataStatus.Message;
                if (mes == null || mes == "Empty argument")
                    if (!MinMax.IsNullOrEmpty())
                        mes = "Max. spread of data in this column: " + MinMax;
                return mes;
            }
        }

        Teldetix.Contracts.Questions.QuerySkeleton _skeleton;

        /// <summary>
        /// Makes sure the cached skeleton has at least one entry and overwrites only entry 0's
        /// Column. Any further loaded entries stay as they are. A clone is returned so the cache is
        /// not handed out.
        /// </summary>
        public override Teldetix.Contracts.Questions.QuerySkeleton Skeleton
        {
            get
            {
                if (_skeleton == null)
                    _skeleton = new Teldetix.Contracts.Questions.QuerySkeleton();

                if (_skeleton.Entries.Count==0)
                    _skeleton.Entries.Add(new Teldetix.Contracts.Questions.QuerySkeleton.Entry());
                _skeleton.Entries[0].Column = Column.Skeleton;

                _skeleton.Range_Regular = Range.Skeleton;
                _skeleton.Restriction = Restriction.Query.Value;
                _skeleton.Type = Teldetix.Contracts.Questions.QuestionTypesEnum.SingleColumnMatching;

                return _skeleton.Clone();
            }
        }

        /// <summary>
        /// Refreshes the column choices and checks the range again, which recalculates. It then
        /// recomputes the spread for the current column.
        /// </summary>
        public sealed override void Recalculate()
        {
            if (!_inited) return;
            Restriction.CheckRestriction();
            Column.PossibleValues = _mainWizardEngine.RawDataColumns; // if raw data is lost, some columowns columns may appear. we don't need them.
                                                                        // moreover, assigning Skeleton with nonexistent columns leads to CorruptSurveyOperation
            Range_ValueChanged(Range.Value);
            RecalcuateMinMax();
        }

        /// <summary>
        /// Reacts to restriction edits by checking the restriction again and recalculating.
        /// </summary>
        protected override void Restriction_QueryChanged(string newValue)
        {
            if (!_inited) return;
            Restriction.CheckRestriction();
            CheckCalcAbilityAndCalc();            
        }

        public SmartComboField Column { get; }
        /// <summary>
        /// A new column changes the engine selection, the total and the data spread, so all three
        /// are refreshed.
        /// </summary>
        void Column_ValueChanged(string newValue)
        {
            if (!_inited) return;
            SelectColumnInExcel();
            CheckCalcAbilityAndCalc();
            RecalcuateMinMax();
        }

        void SelectColumnInExcel()
        {
            // An incorrect column is not passed on to the engine.
            if (!Column.IsIncorrect)
                _mainWizardEngine.SelectColumns(new string[] { Column.Value });
        }

        /// <summary>
        /// Resets the Abs-matching status to Notice. An empty or incorrect column turns calculation
        /// off, and through the CanCalculate setter that clears Abs. Otherwise CanCalculate follows
        /// the restriction's correctness, the cell cache is marked stale, and Abs is recomputed
        /// from the range.
        /// </summary>
        protected void CheckCalcAbilityAndCalc()
        {
            if (!_inited) return;

            AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Notice;
            if (Column.IsEmpty || Column.IsIncorrect)
            {
                Column.DataStatus.Message = "Please, choose a correct column";
                CanCalculate = false;
            }
            else
            {
                CanCalculate = !Restriction.Query.IsIncorrect;

                _locationsOfAllCells = null;

                if (CanCalculate)
                {
                    if (!Range.IsEmpty)
                    {
                        try
                        {
                            // The result is kept in a local first, so Abs changes only after
                            // Calculate has succeeded.
                            var n = Calculate(Range.Value).Result1;
                            Range.IsIncorrect = false;
                            Abs = n;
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
                    // Raised on every successful pass. When calculation is off, only a change of
                    // CanCalculate raises it.
                    RecalculationRequired?.Invoke();
                }
            }
        }


        /// <summary>
        /// Asks Tabulation for the column's minimum and maximum and rounds each to 4 decimals.
        /// Example: 0.123456 and 9.87654321 give "0.1235 to 9.8765". A missing result or bound sets
        /// MinMax to null.
        /// </summary>
        void RecalcuateMinMax()
        {
            var minMax = _mainWizardEngine.Tabulation.CalculateMinMax(Column.Value);
            if (minMax != null && minMax.Min != null && minMax.Max != null)
                MinMax = $"{Math.Round(minMax.Min.Value, 4)} to {Math.Round(minMax.Max.Value, 4)}";
            else
                MinMax = null;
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
            // Adds up Calculate for every range, and ranges that throw count as nothing. The
            // result is true when the sum is within 1e-8 of Abs, or when nothing can be
            // calculated. In that second case total is null. A null Abs or a mismatch sets the
            // Error status and returns false.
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
            {
                AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Notice;
            }
            total = null;
            return true;
        }

        public string Query
        {
            get
            {
                // A non-empty restriction prefixes the query with "$". Example: column X with a
                // restriction gives "$X(#1)", and without one gives "X(#1)".
                var s = Restriction.Query.IsEmpty ? "" : "$";
                return s + $"{Column.Value}(#1)";
            }
        }

        public void FillRangeIfNeed(string[] ranges)
        {
            // Only in auto-fill mode the range is filled with the min–max range that Tabulation
            // derives from the given ranges.
            if (Range.AutoFill)
                Range.SetValue = MainWizardEngine.Tabulation.GetMinMaxRange(ranges);
        }

        public SmartTextField Range { get; }
        /// <summary>
        /// A range that fails CheckRange is marked incorrect and shows the exception message. The
        /// calculation step runs either way.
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
                // A null value set over a null field counts as equal, so nothing is announced.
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
        /// Returns null when calculation is not possible, including while loading.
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
            // False while _inited is unset, so loading never calculates.
            get { return _canCalculate && _inited; }
            private set
            {
                if (_canCalculate != value)
                {
                    _canCalculate = value;
                    // Stores an empty array. The getter returns it as it is until
                    // CheckCalcAbilityAndCalc sets the cache back to null.
                    _locationsOfAllCells = new RowCol[0];
                    // Losing calculation clears Abs and resets the matching status.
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
        /// Lazy cache, looked up again only when it is null. The lookup runs only for a non-zero,
        /// non-null Abs, and a failing lookup caches an empty array.
        /// </summary>
        public RowCol[] LocationsOfAllCells
        {
            get
            {
                if (_locationsOfAllCells == null)
                    if (Abs != null && Abs != 0)
                    {
                        try {  _locationsOfAllCells = FindCells(Range.Value); }
                        catch { _locationsOfAllCells = new RowCol[0]; }
                    }
                    else
                        _locationsOfAllCells = new RowCol[0];
                return _locationsOfAllCells;
            }
        }

        public DataStatus AbsMatchingDataStatus { get; }

        // Max. spread of data in this column
        volatile string _minMax;
        /// <summary>
        /// A change also announces RangeToolTip, because the tooltip falls back to this spread.
        /// </summary>
        public string MinMax
        {
            get { return _minMax; }
            private set
            {
                if (_minMax != value)
                {
                    _minMax = value;
                    NotifyPropertyChanged(nameof(MinMax));
                    NotifyPropertyChanged(nameof(RangeToolTip));
                }
            }
        }

        public string GetRange()
        {
            return Range.Value;
        }        

        /// <summary>
        /// Both fields can carry warnings here, so both are told to skip them.
        /// </summary>
        public override void SkipWarnings()
        {
            Column.SkipWarnings();
            Range.SkipWarnings();
        }

        public string[] Columns
        {
            get
            {
                // Always one element, even when no column is chosen.
                return new string[] { Column.Value };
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
