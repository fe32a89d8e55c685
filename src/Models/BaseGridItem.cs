using System;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// One row of a BaseGrid: a label and a range, counted by the grid's query. The grid listens
    /// to DataChanged to keep an empty row at its end.
    /// </summary>
    internal abstract class BaseGridItem : BaseModel
    {
        #region private_fields

        private double? _abs;
        private double? _value;

        #endregion private_fields

        #region constructors

        /// <summary>
        /// Label and Range exist before the subclass constructor runs. _inited stays false; each
        /// subclass sets it last.
        /// </summary>
        protected BaseGridItem(IMainWizardEngine mainWizardEngine)
            : base(mainWizardEngine)
        {
            Label = new SmartTextField();
            MainDataStatus.AddSubStatus(Label.MainDataStatus);
            Label.ValueChanged += Label_ValueChanged;

            Range = new SmartTextField();
            MainDataStatus.AddSubStatus(Range.MainDataStatus);
            Range.ValueChanged += Range_ValueChanged;
        }

        #endregion constructors

        #region public_properties

        public SmartTextField Label { get; }

        public SmartTextField Range { get; }

        /// <summary>
        /// The question's base query, handed down by the grid.
        /// </summary>
        public IQuery Query { get; set; }

        /// <summary>
        /// Set by the grid while the question wires up its query and type.
        /// </summary>
        public bool DontRecalculate { get; set; }

        public double? Abs
        {
            get { return _abs; }
            protected set
            {
                if (_abs != value)
                {
                    _abs = value;
                    NotifyPropertyChanged("Abs");
                    NotifyPropertyChanged("AbsFormatted");
                }
            }
        }

        /// <summary>
        /// A percentage, as the row's tabulation defines it.
        /// </summary>
        public double? Value
        {
            get { return _value; }
            protected set
            {
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged("Value");
                    NotifyPropertyChanged("ValueFormatted");
                }
            }
        }

        public virtual string AbsFormatted => Abs?.ToString("F0");

        public virtual string ValueFormatted => Value?.ToString("F1");

        public abstract RowCol[] LocationsOfAllCells { get; }

        public event Action<BaseGridItem> DataChanged;

        #endregion public_properties

        #region public_methods

        public abstract void Recalculate();

        public virtual void SkipWarnings()
        {
            Label.SkipWarnings();
            Range.SkipWarnings();
        }

        #endregion public_methods

        #region protected_methods

        protected void RaiseDataChanged()
        {
            DataChanged?.Invoke(this);
        }

        /// <summary>
        /// A row with a range should have a label.
        /// </summary>
        protected void SetEmptyLabelWarningIfRangeIsNotEmpty()
        {
            Label.WarningIfEmpty = !Range.IsEmpty;
        }

        protected virtual void Label_ValueChanged(string newValue)
        {
            RaiseDataChanged();
        }

        /// <summary>
        /// Runs also while the item is being built. It does not recalculate: the grid does.
        /// </summary>
        protected virtual void Range_ValueChanged(string newValue)
        {
            SetEmptyLabelWarningIfRangeIsNotEmpty();
            RaiseDataChanged();
        }

        #endregion protected_methods
    }
}
