/*
 * A text field limited to a list of allowed strings. It re-checks membership on every value
 * change, whenever the list is replaced, and after loading from a skeleton. A value outside the
 * list marks the field incorrect, which gives it an Error status.
 */
using Teldetix.Contracts.Questions;

namespace Teldetix.Ntable.MainWizard
{
    internal class SmartComboField : SmartTextField
    {
        #region constructors

        public SmartComboField()
        {
            ValueChanged += OnValueChanged;
        }

        #endregion constructors

        #region event_handlers

        /// <summary>
        /// Subscribed in the constructor, so the check runs on every ValueChanged, whether from
        /// Value or SetValue.
        /// </summary>
        private void OnValueChanged(string newValue)
        {
            IsIncorrect = !PossibleValues.ContainsIC(newValue);
        }

        #endregion event_handlers

        #region overloaded_property_IValueEditor

        private volatile string[] _possibleValues;

        public string[] PossibleValues
        {
            get { return _possibleValues; }
            set
            {
                _possibleValues = value;
                NotifyPropertyChanged("PossibleValues");
                // Re-checks the current value, since replacing the list can make it valid or
                // invalid.
                IsIncorrect = !PossibleValues.ContainsIC(Value);
            }
        }

        #endregion overloaded_property_IValueEditor

        #region public_methods

        /// <summary>
        /// The base load writes the value directly without raising ValueChanged, so the membership
        /// check has to be repeated here.
        /// </summary>
        public override void LoadFromSkeleton(FieldSkeleton skeleton)
        {
            base.LoadFromSkeleton(skeleton);
            IsIncorrect = !PossibleValues.ContainsIC(Value);
        }

        #endregion public_methods
    }
}
