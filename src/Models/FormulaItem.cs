using System;
using Teldetix.Contracts.Questions;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// One formula row: a name, a range and a tabulation type. Abs is the count for the range and
    /// Value the percentage of the query base (Regular) or the tabulation's own percentage. A row
    /// set by the percent-of-row dialog instead shows its numerator value as a percentage of the
    /// value in the chosen table row; typing another range makes it an ordinary row again.
    /// </summary>
    internal class FormulaItem : BaseGridItem
    {
        #region private_fields

        private TabulationType _tabulationType = TabulationType.Regular;
        private FormulaShowState _showState = FormulaShowState.SubQuestion;
        private bool _showOverview;
        private FormulaItem _partInPercentNumerator;
        private double? _partInPercentNumeratorValue;
        private double? _partInPercentNamedRangeValue;
        private string _partInPercentNamedRange;
        private string _partInPercentRangeText;
        private RowCol[] _locationsOfAllCells;

        #endregion private_fields

        #region constructors

        public FormulaItem(IMainWizardEngine mainWizardEngine)
            : base(mainWizardEngine)
        {
            _inited = true;
        }

        /// <summary>
        /// The numerator row is resolved by the grid once all rows are loaded.
        /// </summary>
        public FormulaItem(IMainWizardEngine mainWizardEngine, FormulasSkeleton.Entry skeleton)
            : base(mainWizardEngine)
        {
            Label.LoadFromSkeleton(skeleton.Text);
            Range.LoadFromSkeleton(skeleton.Range);
            _tabulationType = skeleton.TabulationType;
            _showState = skeleton.ShowState;
            _partInPercentNumeratorValue = skeleton.PartInPercent_NumeratorValue;
            _partInPercentNamedRangeValue = skeleton.PartInPercent_NamedRangeValue;
            _partInPercentNamedRange = skeleton.PartInPercent_NamedRange;
            _inited = true;
        }

        #endregion constructors

        #region public_properties

        /// <summary>
        /// Shown in the percent-of-row dialog as "Name: range".
        /// </summary>
        public string Name => Label.Value;

        public TabulationType TabulationType
        {
            get { return _tabulationType; }
            set
            {
                if (_tabulationType == value)
                {
                    return;
                }
                _tabulationType = value;
                NotifyPropertyChanged("TabulationType");
                RaiseDataChanged();
                Recalculate();
            }
        }

        /// <summary>
        /// Where the row is shown in the table; the overview is offered only when the grid shows
        /// one.
        /// </summary>
        public FormulaShowState ShowState
        {
            get { return _showState; }
            set
            {
                if (_showState == value)
                {
                    return;
                }
                _showState = value;
                NotifyPropertyChanged("ShowState");
            }
        }

        public FormulaShowState[] PossibleShowStates => ShowOverview
            ? new[] { FormulaShowState.None, FormulaShowState.SubQuestion, FormulaShowState.Overview, FormulaShowState.SubQuestionAndOverview }
            : new[] { FormulaShowState.None, FormulaShowState.SubQuestion };

        /// <summary>
        /// Set by the grid. Losing the overview drops it from ShowState.
        /// </summary>
        public bool ShowOverview
        {
            get { return _showOverview; }
            set
            {
                if (_showOverview == value)
                {
                    return;
                }
                _showOverview = value;
                NotifyPropertyChanged("ShowOverview");
                NotifyPropertyChanged("PossibleShowStates");
                if (!value)
                {
                    ShowState &= ~FormulaShowState.Overview;
                }
            }
        }

        public bool IsPartInPercent => PartInPercent_Numerator != null;

        /// <summary>
        /// Setting it expects the dialog to write "Name: range" of the numerator into Range next.
        /// </summary>
        public FormulaItem PartInPercent_Numerator
        {
            get { return _partInPercentNumerator; }
            set
            {
                _partInPercentNumerator = value;
                _partInPercentRangeText = value == null ? null : value.Name + ": " + value.Range.Value;
                NotifyPropertyChanged("PartInPercent_Numerator");
                Recalculate();
            }
        }

        public double? PartInPercent_NumeratorValue
        {
            get { return _partInPercentNumeratorValue; }
            set
            {
                _partInPercentNumeratorValue = value;
                NotifyPropertyChanged("PartInPercent_NumeratorValue");
                Recalculate();
            }
        }

        public double? PartInPercent_NamedRangeValue
        {
            get { return _partInPercentNamedRangeValue; }
            set
            {
                _partInPercentNamedRangeValue = value;
                NotifyPropertyChanged("PartInPercent_NamedRangeValue");
                Recalculate();
            }
        }

        /// <summary>
        /// Workbook name of the denominator cell; null when no row is chosen.
        /// </summary>
        public string PartInPercent_NamedRange
        {
            get { return _partInPercentNamedRange; }
            set
            {
                _partInPercentNamedRange = value;
                NotifyPropertyChanged("PartInPercent_NamedRange");
            }
        }

        public bool IsEmpty => Label.IsEmpty && Range.IsEmpty;

        #endregion public_properties

        #region public_methods

        /// <summary>
        /// The saved form of this row. numeratorIndex is the numerator's index among the saved
        /// rows, or null.
        /// </summary>
        public FormulasSkeleton.Entry GetSkeleton(int? numeratorIndex)
        {
            return new FormulasSkeleton.Entry
            {
                Text = Label.Skeleton,
                Range = Range.Skeleton,
                TabulationType = TabulationType,
                ShowState = ShowState,
                PartInPercent_NumeratorIndex = IsPartInPercent ? numeratorIndex : null,
                PartInPercent_NumeratorName = PartInPercent_Numerator?.Name,
                PartInPercent_NumeratorValue = IsPartInPercent ? PartInPercent_NumeratorValue : null,
                PartInPercent_NamedRange = IsPartInPercent ? PartInPercent_NamedRange : null,
                PartInPercent_NamedRangeValue = IsPartInPercent ? PartInPercent_NamedRangeValue : null
            };
        }

        /// <summary>
        /// Restores the numerator of a loaded row; its range then holds the saved preview text.
        /// </summary>
        public void RestorePartInPercentNumerator(FormulaItem numerator)
        {
            _partInPercentNumerator = numerator;
            _partInPercentRangeText = numerator == null ? null : Range.Value;
        }

        /// <summary>
        /// A percent-of-row row divides its numerator value by the table row's value. Any other
        /// row checks its range and counts it with the query; an empty or invalid range, or a
        /// query that cannot calculate, clears both results.
        /// </summary>
        public override void Recalculate()
        {
            if (!_inited || DontRecalculate)
            {
                return;
            }

            _locationsOfAllCells = null;

            if (IsPartInPercent)
            {
                Range.IsIncorrect = false;
                Abs = null;
                Value = PartInPercent_NumeratorValue != null && PartInPercent_NamedRangeValue != null && PartInPercent_NamedRangeValue != 0
                    ? PartInPercent_NumeratorValue / PartInPercent_NamedRangeValue * 100
                    : null;
                return;
            }

            if (Range.IsEmpty)
            {
                Range.IsIncorrect = false;
                SetNoValue();
                return;
            }

            try
            {
                _mainWizardEngine.Tabulation.CheckRange(Range.Value);
                Range.IsIncorrect = false;
            }
            catch (Exception e)
            {
                Range.IsIncorrect = true;
                Range.DataStatus.Message = e.Message;
                SetNoValue();
                return;
            }

            if (Query == null || !Query.CanCalculate)
            {
                SetNoValue();
                return;
            }

            try
            {
                var result = Query.Calculate(Range.Value, TabulationType);
                Abs = result?.Result1;
                if (TabulationType == TabulationType.Regular)
                {
                    Value = Abs == null || Query.Abs == null || Query.Abs == 0 ? null : Abs / Query.Abs * 100;
                }
                else
                {
                    Value = result?.Result2;
                }
            }
            catch (Exception e)
            {
                Range.IsIncorrect = true;
                Range.DataStatus.Message = e.Message;
                SetNoValue();
            }
        }

        #endregion public_methods

        #region location

        /// <summary>
        /// Built lazily and kept until the next Recalculate. Empty for a percent-of-row row, for a
        /// null or zero Abs, and when the lookup throws.
        /// </summary>
        public override RowCol[] LocationsOfAllCells
        {
            get
            {
                if (_locationsOfAllCells == null)
                {
                    if (IsPartInPercent || Abs == null || Abs == 0 || Query == null)
                    {
                        _locationsOfAllCells = new RowCol[0];
                    }
                    else
                    {
                        try
                        {
                            _locationsOfAllCells = Query.FindCells(Range.Value) ?? new RowCol[0];
                        }
                        catch
                        {
                            _locationsOfAllCells = new RowCol[0];
                        }
                    }
                }
                return _locationsOfAllCells;
            }
        }

        #endregion location

        #region event_handlers

        protected override void Range_ValueChanged(string newValue)
        {
            base.Range_ValueChanged(newValue);
            if (!_inited)
            {
                return;
            }
            if (IsPartInPercent && newValue != _partInPercentRangeText)
            {
                ClearPartInPercent();
            }
            Recalculate();
        }

        #endregion event_handlers

        #region private_methods

        private void SetNoValue()
        {
            Abs = null;
            Value = null;
        }

        private void ClearPartInPercent()
        {
            _partInPercentNumerator = null;
            _partInPercentRangeText = null;
            _partInPercentNumeratorValue = null;
            _partInPercentNamedRangeValue = null;
            _partInPercentNamedRange = null;
            NotifyPropertyChanged("PartInPercent_Numerator");
            NotifyPropertyChanged("PartInPercent_NumeratorValue");
            NotifyPropertyChanged("PartInPercent_NamedRangeValue");
            NotifyPropertyChanged("PartInPercent_NamedRange");
        }

        #endregion private_methods
    }
}
