using System;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// One raw-data column of a multi-column query with its label. The item counts its column
    /// against the range and restriction it shares with the query and the other items; the query
    /// owns the validity of that shared range.
    /// </summary>
    internal abstract class QueryItem_Base : BaseModel
    {
        #region private_fields

        private volatile bool _canCalculate;
        private double? _abs;
        private bool _canBeRemoved = true;
        private RowCol[] _locationsOfAllCells;

        #endregion private_fields

        #region constructors

        /// <summary>
        /// _inited stays false; each subclass sets it last.
        /// </summary>
        protected QueryItem_Base(IMainWizardEngine mainWizardEngine, SmartTextField range, Restriction restriction, string[] possibleColumns, bool columnIsRequired)
            : base(mainWizardEngine)
        {
            Range = range;
            Restriction = restriction;

            AbsMatchingDataStatus = new DataStatus();
            MainDataStatus.AddSubStatus(AbsMatchingDataStatus);

            Column = new SmartComboField
            {
                ErrorIfEmpty = columnIsRequired,
                PossibleValues = possibleColumns
            };
            MainDataStatus.AddSubStatus(Column.MainDataStatus);
            Column.ValueChanged += Column_ValueChanged;

            Label = new SmartTextField();
            MainDataStatus.AddSubStatus(Label.MainDataStatus);
        }

        #endregion constructors

        #region public_properties

        public SmartComboField Column { get; }

        public SmartTextField Label { get; }

        /// <summary>
        /// The query's range, the same instance for every item.
        /// </summary>
        public SmartTextField Range { get; }

        public double? Abs
        {
            get { return _abs; }
            private set
            {
                if (_abs != value)
                {
                    _abs = value;
                    NotifyPropertyChanged("Abs");
                }
            }
        }

        /// <summary>
        /// Reads false until construction is finished. Turning it off clears Abs and the
        /// total-matching status.
        /// </summary>
        public bool CanCalculate
        {
            get { return _canCalculate && _inited; }
            private set
            {
                if (_canCalculate != value)
                {
                    _canCalculate = value;
                    _locationsOfAllCells = null;
                    if (!value)
                    {
                        Abs = null;
                        AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Notice;
                    }
                    NotifyPropertyChanged("CanCalculate");
                }
            }
        }

        public bool CanBeRemoved
        {
            get { return _canBeRemoved; }
            set
            {
                if (_canBeRemoved != value)
                {
                    _canBeRemoved = value;
                    NotifyPropertyChanged("CanBeRemoved");
                }
            }
        }

        #endregion public_properties

        #region protected_properties

        protected Restriction Restriction { get; }

        protected DataStatus AbsMatchingDataStatus { get; }

        #endregion protected_properties

        #region calculation

        /// <summary>
        /// Column Age gives "$Age(#1)" with a restriction and "Age(#1)" without.
        /// </summary>
        private string Query
        {
            get
            {
                var prefix = Restriction.Query.IsEmpty ? "" : "$";
                return prefix + $"{Column.Value}(#1)";
            }
        }

        /// <summary>
        /// An empty or incorrect column blocks calculation, and so does an incorrect restriction.
        /// An empty shared range gives a null Abs. A failed calculation is reported on this item,
        /// not on the shared range.
        /// </summary>
        public void CheckCalcAbilityAndCalc()
        {
            if (!_inited)
            {
                return;
            }

            AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Notice;
            if (Column.IsEmpty || Column.IsIncorrect)
            {
                if (Column.IsIncorrect || Column.ErrorIfEmpty)
                {
                    Column.DataStatus.Message = "Please, choose a correct column";
                }
                CanCalculate = false;
                return;
            }

            CanCalculate = !Restriction.Query.IsIncorrect;
            _locationsOfAllCells = null;
            if (!CanCalculate)
            {
                return;
            }

            if (Range.IsEmpty)
            {
                Abs = null;
                return;
            }

            try
            {
                Abs = Calculate(Range.Value).Result1;
            }
            catch (Exception e)
            {
                Abs = null;
                AbsMatchingDataStatus.Status = DataStatus.StatusTypes.Error;
                AbsMatchingDataStatus.Message = e.Message;
            }
        }

        /// <summary>
        /// Returns null when calculation is not possible. An empty restriction is passed as null.
        /// </summary>
        public ITabulationResult Calculate(string range, TabulationType type = TabulationType.Sectors)
        {
            if (!CanCalculate)
            {
                return null;
            }
            var restriction = Restriction.Query.IsEmpty ? null : Restriction.Query.Value;
            return _mainWizardEngine.Tabulation.Calculate(Query, range, restriction, type);
        }

        public RowCol[] FindCells(string range)
        {
            if (!CanCalculate)
            {
                return null;
            }
            var restriction = Restriction.Query.IsEmpty ? null : Restriction.Query.Value;
            return _mainWizardEngine.Tabulation.FindCells(Query, range, restriction);
        }

        /// <summary>
        /// Searched lazily, and only for a nonzero Abs; a failed search caches an empty array.
        /// </summary>
        private RowCol[] LocationsOfAllCells
        {
            get
            {
                if (_locationsOfAllCells == null)
                {
                    if (Abs != null && Abs != 0)
                    {
                        try
                        {
                            _locationsOfAllCells = FindCells(Range.Value) ?? new RowCol[0];
                        }
                        catch
                        {
                            _locationsOfAllCells = new RowCol[0];
                        }
                    }
                    else
                    {
                        _locationsOfAllCells = new RowCol[0];
                    }
                }
                return _locationsOfAllCells;
            }
        }

        public void SelectCells()
        {
            if (CanCalculate)
            {
                _mainWizardEngine.SelectCells(LocationsOfAllCells);
            }
        }

        #endregion calculation

        #region item_management

        public event Action<QueryItem_Base> AddItemAfterThisRequest;

        public event Action<QueryItem_Base> RemoveThisItemRequest;

        public void AddNewItemAfterThis()
        {
            AddItemAfterThisRequest?.Invoke(this);
        }

        public void Remove()
        {
            RemoveThisItemRequest?.Invoke(this);
        }

        #endregion item_management

        #region event_handlers

        private void Column_ValueChanged(string newValue)
        {
            if (!_inited)
            {
                return;
            }
            OnColumnChanged();
        }

        /// <summary>
        /// Runs after a column change once the item is built. The query recalculates the item in
        /// answer to the subclass's SelectedColumnChanged.
        /// </summary>
        protected abstract void OnColumnChanged();

        #endregion event_handlers

        #region public_methods

        /// <summary>
        /// The shared range is skipped here; the query skips it once.
        /// </summary>
        public void SkipWarnings()
        {
            Column.SkipWarnings();
            Label.SkipWarnings();
        }

        #endregion public_methods
    }
}
