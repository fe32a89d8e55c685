using System;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// One statement of a matrix question: a column and its label, counted against the range the
    /// query shares with all statements.
    /// </summary>
    internal class QueryItem_Battery : QueryItem_Base
    {
        #region private_fields

        private bool _canAddNewItemAfterThis = true;
        private volatile string _minMax;

        #endregion private_fields

        #region constructors

        public QueryItem_Battery(IMainWizardEngine mainWizardEngine, SmartTextField range, Restriction restriction)
            : base(mainWizardEngine, range, restriction, mainWizardEngine.RawDataColumns, true)
        {
            _inited = true;
        }

        #endregion constructors

        #region public_properties

        public bool CanAddNewItemAfterThis
        {
            get { return _canAddNewItemAfterThis; }
            set
            {
                if (_canAddNewItemAfterThis != value)
                {
                    _canAddNewItemAfterThis = value;
                    NotifyPropertyChanged("CanAddNewItemAfterThis");
                }
            }
        }

        /// <summary>
        /// Spread of the data in this column, e.g. "1 to 5"; null when it is unknown.
        /// </summary>
        public string MinMax
        {
            get { return _minMax; }
            private set
            {
                if (_minMax != value)
                {
                    _minMax = value;
                    NotifyPropertyChanged("MinMax");
                    MinMaxChanged?.Invoke(value);
                }
            }
        }

        public event Action<string> MinMaxChanged;

        public event Action<QueryItem_Battery> SelectedColumnChanged;

        public event Action<QueryItem_Battery> SetCurrentRequest;

        #endregion public_properties

        #region public_methods

        /// <summary>
        /// Min and max are rounded to 4 places. If either is missing, MinMax is null.
        /// </summary>
        public void RecalcuateMinMax()
        {
            var minMax = Column.IsEmpty ? null : _mainWizardEngine.Tabulation.CalculateMinMax(Column.Value);
            if (minMax != null && minMax.Min != null && minMax.Max != null)
            {
                MinMax = $"{Math.Round(minMax.Min.Value, 4)} to {Math.Round(minMax.Max.Value, 4)}";
            }
            else
            {
                MinMax = null;
            }
        }

        /// <summary>
        /// Sums the counts of the ranges and compares the sum with Abs (within 1e-8). Ranges that
        /// throw add nothing. When nothing can be calculated, total is null and true is returned.
        /// </summary>
        public bool CheckTotal(string[] ranges, out double? total)
        {
            if (CanCalculate)
            {
                total = 0.0;
                foreach (var r in ranges)
                {
                    try
                    {
                        total += Calculate(r).Result1;
                    }
                    catch
                    {
                    }
                }
                if (Abs != null && total != null && Math.Abs(Abs.Value - total.Value) < 1e-8)
                {
                    AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Notice;
                    return true;
                }
                AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Error;
                return false;
            }
            AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Notice;
            total = null;
            return true;
        }

        public void SetCurrent()
        {
            SetCurrentRequest?.Invoke(this);
        }

        #endregion public_methods

        #region event_handlers

        protected override void OnColumnChanged()
        {
            if (!Column.IsIncorrect && !Column.IsEmpty)
            {
                _mainWizardEngine.SelectColumns(Column.Value);
            }
            SelectedColumnChanged?.Invoke(this);
        }

        #endregion event_handlers
    }
}
