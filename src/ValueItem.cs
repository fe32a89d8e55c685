/*
 * One row of a values grid: a code, a label and an inherited range that counts for this row. While
 * the range is auto-filled, it is derived from the code, or failing that from numbers in the
 * label. Recalculate validates the range through the engine's tabulation, asks the query for an
 * absolute figure, and turns it into a percentage of the query's own total. The cell locations
 * behind that figure are found lazily and cached until the next recalculation.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Teldetix.Contracts.Questions;

namespace Teldetix.Ntable.MainWizard
{
    internal class ValueItem : BaseGridItem
    {
        #region constructors

        public ValueItem(IMainWizardEngine mainWizardEngine)
            : base(mainWizardEngine)
        {
            AbsDataStatus = new DataStatus();
            MainDataStatus.AddSubStatus(AbsDataStatus);

            // The range warns while its text was derived automatically and not yet confirmed by
            // the user.
            Range.WarningIfAutoFill = true;

            Code = new SmartTextField();
            Code.ValueChanged += OnCodeValueChanged;

            // Set last; Recalculate and Label_ValueChanged ignore calls made before this point.
            _inited = true;
        }

        /// <summary>
        /// Rebuilds a row from a saved entry, keeping a saved range and deriving one only if the
        /// saved range is empty and still auto-filled.
        /// </summary>
        public ValueItem(IMainWizardEngine mainWizardEngine, ValuesSkeleton.Entry skeleton)
            : base(mainWizardEngine)
        {
            AbsDataStatus = new DataStatus();
            MainDataStatus.AddSubStatus(AbsDataStatus);

            // The initializer runs before the handler below is attached, so loading the code
            // neither derives a range nor recomputes GrayLevel.
            Code = new SmartTextField {SetValue = skeleton.Code};
            Code.ValueChanged += OnCodeValueChanged;
            CodeBold = skeleton.CodeBold;
            CodeItalic = skeleton.CodeItalic;
            Range.LoadFromSkeleton(skeleton.Range);

            // This first pass can only use the code, because the label is loaded further down.
            if (Range.IsEmpty)
            {
                AnalyzeCodeAndLabelForRange();
            }

            Label.LoadFromSkeleton(skeleton.Text);
            LabelBold = skeleton.TextBold;
            LabelItalic = skeleton.TextItalic;

            // GrayLevel is taken from the saved entry rather than recounted from the code.
            GrayLevel = skeleton.TextGrayLevel;

            _inited = true;

            // Second pass, after the label is loaded, so a number found only in the label can
            // still fill an empty range.
            if (Range.IsEmpty)
            {
                AnalyzeCodeAndLabelForRange();
            }
        }

        /// <summary>
        /// F0 rounds to a whole number, so 12.6 gives "13"; null stays null.
        /// </summary>
        public override string AbsFormatted => Abs?.ToString("F0");

        public override string ValueFormatted => Value?.ToString("F0");

        #endregion constructors

        #region public_fields

        /// <summary>
        /// Matches the first run of digits in a label, used when no two-number range is found.
        /// </summary>
        private static readonly Regex _oneValRegex = new Regex(@"\d+", RegexOptions.Compiled);

        /// <summary>
        /// Matches digit groups split by a single space, which are joined before range matching, so
        /// "1 000" becomes "1000".
        /// </summary>
        private static readonly Regex _valWithSpaceRegex = new Regex(@"\d+ \d+", RegexOptions.Compiled);

        /// <summary>
        /// Matches two numbers joined by a hyphen, an en dash or "to", with optional spaces; for
        /// example "Aged 18 – 24" captures 18 and 24.
        /// </summary>
        private static readonly Regex _twoValRegex = new Regex(@"(\d+)\s*(?:-|\u2013|to)\s*(\d+)", RegexOptions.Compiled);

        public SmartTextField Code { get; }

        #endregion public_fields

        #region private_methods

        /// <summary>
        /// A code change re-derives the range and sets GrayLevel to the number of overcode symbols
        /// in the code, so a code with two of them gets 2 and a null code gets 0.
        /// </summary>
        private void OnCodeValueChanged(string newValue)
        {
            AnalyzeCodeAndLabelForRange();
            GrayLevel = (newValue ?? "").Count(c => c == _mainWizardEngine.TableSettings.OvercodeSymbol);
            RaiseDataChanged();
        }

        /// <summary>
        /// Does nothing once the user has typed a range. An integer code wins: "5" gives "5 to 5".
        /// Otherwise the label is tried: "18-24" gives "18 to 24", and "1 000 or more" gives "1000
        /// to 1000". If nothing is found the range is cleared. SetValue keeps the result marked
        /// auto-filled.
        /// </summary>
        private void AnalyzeCodeAndLabelForRange()
        {
            if (!Range.AutoFill)
            {
                return;
            }

            string resault = null;

            #region analyze_for_code

            int code;
            if (Code != null && int.TryParse(Code.Value, out code))
            {
                resault = code + " to " + code;
            }

            #endregion analyze_for_code

            #region analyze_for_label

            if (resault == null && Label.Value != null)
            {
                var text = Label.Value;
                text = _valWithSpaceRegex.Replace(text, m => m.Value.Replace(" ", ""));
                var match = _twoValRegex.Match(text);
                if (match.Success)
                {
                    resault = match.Groups[1].Value + " to " + match.Groups[2].Value;
                }
                else
                {
                    match = _oneValRegex.Match(text);
                    if (match.Success)
                    {
                        resault = match.Value + " to " + match.Value;
                    }
                }
            }

            #endregion analyze_for_label

            Range.SetValue = resault;
        }

        /// <summary>
        /// Clears the location cache, validates the range and asks the query for the absolute
        /// figure. Value becomes a percentage of the query total: Abs 30 with Query.Abs 120 gives
        /// 25. Any failure or missing input leaves both null.
        /// </summary>
        public override void Recalculate()
        {
            if (!_inited || DontRecalculate)
                return;

            Action noValue = () =>
                {
                    Abs = null;
                    Value = null;
                };

            // Dropped here so LocationsOfAllCells is rebuilt for the new figures.
            _locationsOfAllCells = null;

            #region check_range

            try
            {
                if (!Range.IsEmpty)
                {
                    // CheckRange signals an invalid range by throwing; the message is shown on the
                    // range field.
                    _mainWizardEngine.Tabulation.CheckRange(Range.Value);
                    Range.IsIncorrect = false;
                }
                else
                {
                    // An empty range is not an error; the row simply has no figures.
                    Range.IsIncorrect = false;
                    noValue.Invoke();
                    return;
                }
            }
            catch (Exception e)
            {
                Range.IsIncorrect = true;
                Range.DataStatus.Message = e.Message;
                noValue.Invoke();
                return;
            }

            #endregion check_range

            // Without a query that can calculate, the row shows no figures, but the range is not
            // marked incorrect.
            if (Query == null || !Query.CanCalculate)
            {
                noValue.Invoke();
                return;
            }

            try
            {
                var result = Query.Calculate(Range.Value, TabulationType.Abs);
                Abs = result.Result1;

                #region enter_value

                try
                {
                    //ReSharper disable CompareOfFloatsByEqualityOperator
                    Value = Query.Abs == 0d || Query.Abs == null || Abs == null
                        ? //ReSharper restore CompareOfFloatsByEqualityOperator
                            null
                        : Abs/Query.Abs*100;
                }
                catch
                {
                    Value = null;
                }

                #endregion enter_value
            }
            catch (Exception e)
            {
                // A calculation failure is reported on the range field, because the range is the
                // input sent to the query.
                Range.IsIncorrect = true;
                Range.DataStatus.Message = e.Message;
                noValue.Invoke();
            }
        }

        #endregion private_methods

        #region UI

        private volatile bool _codeBold;
        private volatile bool _labelBold;
        private volatile bool _codeItalic;
        private volatile bool _labelItalic;

        public bool CodeBold
        {
            get { return _codeBold; }
            set
            {
                _codeBold = value;
                NotifyPropertyChanged("CodeBold");
            }
        }

        public bool LabelBold
        {
            get { return _labelBold; }
            set
            {
                _labelBold = value;
                NotifyPropertyChanged("LabelBold");
            }
        }

        public bool CodeItalic
        {
            get { return _codeItalic; }
            set
            {
                _codeItalic = value;
                NotifyPropertyChanged("CodeItalic");
            }
        }

        public bool LabelItalic
        {
            get { return _labelItalic; }
            set
            {
                _labelItalic = value;
                NotifyPropertyChanged("LabelItalic");
            }
        }

        public int GrayLevel { get; set; }

        public DataStatus AbsDataStatus { get; }

        /// <summary>
        /// Ignored during loading. Otherwise the range is re-derived from the new label, which only
        /// has an effect while the range is still auto-filled.
        /// </summary>
        protected override void Label_ValueChanged(string newValue)
        {
            if (!_inited) return;

            base.Label_ValueChanged(newValue);

            AnalyzeCodeAndLabelForRange();
            SetEmptyLabelWarningIfRangeIsNotEmpty();
        }

        protected override void Range_ValueChanged(string newValue)
        {
            base.Range_ValueChanged(newValue);
            // Listeners are told which row changed, after the base handling has run.
            RangeChanged?.Invoke(this);
        }

        public event Action<ValueItem> RangeChanged;

        #endregion UI

        #region location

        private Teldetix.RowCol[] _locationsOfAllCells;

        /// <summary>
        /// Computed on first read after each Recalculate. A null or zero Abs yields an empty array
        /// without asking the query, and an exception from FindCells also yields an empty array.
        /// </summary>
        public override RowCol[] LocationsOfAllCells
        {
            get
            {
                if (_locationsOfAllCells == null)
                {
                    //ReSharper disable CompareOfFloatsByEqualityOperator
                    if (Abs == null || Abs == 0)
                    //ReSharper restore CompareOfFloatsByEqualityOperator
                    {
                        _locationsOfAllCells = new RowCol[0];
                    }
                    else
                    {
                        try
                        {
                            _locationsOfAllCells = Query.FindCells(Range.Value);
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
    }
}
