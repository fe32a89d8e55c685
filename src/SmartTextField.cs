/*
 * A text value with its own status. The status is recomputed from a fixed priority of flags
 * whenever the value or a flag changes, and it is registered under MainDataStatus. The field also
 * tracks whether its value was filled in automatically. Value is the setter that confirms input
 * and turns auto-fill off; SetValue writes without confirming. Skeleton and LoadFromSkeleton save
 * and restore the text and flags.
 */
using System;
using Teldetix.Contracts.Questions;

namespace Teldetix.Ntable.MainWizard
{
    public class SmartTextField : BaseModel
    {
        #region private_fields

        private string _value;
        private bool _warningIfAutoFill;
        private bool _errorIfEmpty;
        private bool _warningIfEmpty;
        private bool _isIncorrect;
        /// <summary>
        /// Starts true, so a new field counts as auto-filled until a non-empty value is written
        /// through Value.
        /// </summary>
        private bool _isAutoFilled = true;

        #endregion private_fields

        #region constructors

        public SmartTextField()
        {
            DataStatus = new DataStatus();
            MainDataStatus.AddSubStatus(DataStatus);
            CalculateDataStatus();
        }

        #endregion constructors

        #region public_properties

        /// <summary>
        /// Confirming setter. A non-empty value turns auto-fill off before handlers run; clearing
        /// the field turns it back on. For example, writing "Q5" sets AutoFill false, and writing
        /// "" afterwards sets it true again.
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value == value)
                {
                    return;
                }
                _value = value;
                NotifyPropertyChanged("Value");
                TurnOffAutoFillIfNotEmpty();
                ValueChanged?.Invoke(value);
                if (IsEmpty && !AutoFill)
                {
                    AutoFill = true;
                }
                CalculateDataStatus();
            }
        }

        /// <summary>
        /// Write-only setter that does everything Value does except turn auto-fill off. A
        /// code-supplied value therefore stays auto-filled and keeps any WarningIfAutoFill warning.
        /// </summary>
        public string SetValue
        {
            set
            {
                if (_value == value)
                {
                    return;
                }
                _value = value;
                NotifyPropertyChanged("Value");
                ValueChanged?.Invoke(value);
                if (IsEmpty && !AutoFill)
                {
                    AutoFill = true;
                }
                CalculateDataStatus();
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only values all count as empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(Value);

        #endregion public_properties

        #region UI

        /// <summary>
        /// Checks run in priority order: incorrect, then empty with ErrorIfEmpty (both Error), then
        /// empty with WarningIfEmpty, then auto-filled non-empty with WarningIfAutoFill (both
        /// Warning), else Ok. For example, a combo set to "Matrix" via SetValue with
        /// WarningIfAutoFill gets Warning, and a blank one with ErrorIfEmpty gets Error.
        /// </summary>
        private void CalculateDataStatus()
        {
            if (IsIncorrect)
            {
                DataStatus.Status = DataStatus.StatusTypes.Error;
                return;
            }
            if (ErrorIfEmpty && IsEmpty)
            {
                DataStatus.Status = DataStatus.StatusTypes.Error;
                return;
            }
            if (WarningIfEmpty && IsEmpty)
            {
                DataStatus.Status = DataStatus.StatusTypes.Warning;
                return;
            }
            if (WarningIfAutoFill && AutoFill && !IsEmpty)
            {
                DataStatus.Status = DataStatus.StatusTypes.Warning;
                return;
            }
            DataStatus.Status = DataStatus.StatusTypes.Ok;
        }

        public DataStatus DataStatus { get; }

        /// <summary>
        /// The setter is private, so auto-fill changes only through the value setters, the two
        /// public methods, SkipWarnings and LoadFromSkeleton. IsAutoFilledChanged fires only on a
        /// real change.
        /// </summary>
        public bool AutoFill
        {
            get
            { return _isAutoFilled; }
            private set
            {
                if (_isAutoFilled == value)
                    return;
                _isAutoFilled = value;
                CalculateDataStatus();
                IsAutoFilledChanged?.Invoke();
            }
        }

        public void TurnOffAutoFillIfNotEmpty()
        {
            if (!IsEmpty)
            {
                AutoFill = false;
            }
        }

        public void TurnOnAutoFill()
        {
            AutoFill = true;
        }

        public bool WarningIfAutoFill
        {
            get { return _warningIfAutoFill; }
            set
            {
                _warningIfAutoFill = value;
                CalculateDataStatus();
            }
        }

        public bool ErrorIfEmpty
        {
            get { return _errorIfEmpty; }
            set
            {
                _errorIfEmpty = value;
                CalculateDataStatus();
            }
        }

        public bool WarningIfEmpty
        {
            get { return _warningIfEmpty; }
            set
            {
                _warningIfEmpty = value;
                CalculateDataStatus();
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment recomputes the status.
        /// </summary>
        public bool IsIncorrect
        {
            get { return _isIncorrect; }
            set
            {
                _isIncorrect = value;
                CalculateDataStatus();
            }
        }

        public event Action<string> ValueChanged;
        public event Action IsAutoFilledChanged;

        #endregion UI

        #region public_methods

        /// <summary>
        /// Turns off only the warning sources. ErrorIfEmpty and IsIncorrect are untouched, so
        /// errors stay.
        /// </summary>
        public void SkipWarnings()
        {
            WarningIfAutoFill = false;
            AutoFill = false;
            WarningIfEmpty = false;
        }

        /// <summary>
        /// Returns a new skeleton on each read.
        /// </summary>
        public FieldSkeleton Skeleton => new FieldSkeleton
                                             {
                                                 Text = Value,
                                                 TextIsAutoFilled = AutoFill,
                                                 WarningIfIsAutoFilled = WarningIfAutoFill,
                                                 WarningIfIsEmpty = WarningIfEmpty
                                             };

        /// <summary>
        /// A null skeleton leaves the field unchanged. The text is written straight to the field,
        /// so no ValueChanged or "Value" notification is raised and auto-fill is not recomputed
        /// from the text. Each nullable flag is applied only when present, and each applied flag
        /// recomputes the status again.
        /// </summary>
        public virtual void LoadFromSkeleton(FieldSkeleton skeleton)
        {
            if (skeleton == null)
            {
                return;
            }
            _value = skeleton.Text;
            CalculateDataStatus();
            if (skeleton.TextIsAutoFilled.HasValue)
            {
                AutoFill = skeleton.TextIsAutoFilled.Value;
            }
            if (skeleton.WarningIfIsAutoFilled.HasValue)
            {
                WarningIfAutoFill = skeleton.WarningIfIsAutoFilled.Value;
            }
            if (skeleton.WarningIfIsEmpty.HasValue)
            {
                WarningIfEmpty = skeleton.WarningIfIsEmpty.Value;
            }
        }

        #endregion public_methods
    }
}
