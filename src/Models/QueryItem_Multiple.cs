using System;
using System.Linq;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// One answer column of a multiple-choice question. Abs counts the respondents whose column
    /// holds the value to count; the shared range is that value as "v to v", or empty when there
    /// is none. An empty column is allowed and counts nothing.
    /// </summary>
    internal class QueryItem_Multiple : QueryItem_Base
    {
        #region private_fields

        private double? _percent;

        #endregion private_fields

        #region constructors

        public QueryItem_Multiple(IMainWizardEngine mainWizardEngine, SmartTextField valueToCountRange, Restriction restriction)
            : base(mainWizardEngine, valueToCountRange, restriction, new[] { "" }.Concat(mainWizardEngine.RawDataColumns ?? new string[0]).ToArray(), false)
        {
            _inited = true;
        }

        #endregion constructors

        #region public_properties

        /// <summary>
        /// Set by the query: Abs as a percentage of the respondents of all answer columns.
        /// </summary>
        public double? Percent
        {
            get { return _percent; }
            set
            {
                if (_percent != value)
                {
                    _percent = value;
                    NotifyPropertyChanged("Percent");
                }
            }
        }

        public event Action<QueryItem_Multiple> SelectedColumnChanged;

        #endregion public_properties

        #region public_methods

        /// <summary>
        /// For entries loaded from a saved or imported question: a row left without a column is
        /// flagged with a warning from now on.
        /// </summary>
        public void InitCheckingForEmptyRows()
        {
            Column.WarningIfEmpty = true;
        }

        #endregion public_methods

        #region event_handlers

        protected override void OnColumnChanged()
        {
            SelectedColumnChanged?.Invoke(this);
        }

        #endregion event_handlers
    }
}
