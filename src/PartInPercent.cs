/*
 * Backs a dialog that expresses a tabulated numerator as a percentage of a value read from a table
 * row. Setting ExcelNamedRange or ExcelRowNumber reads that row's value into ExcelRowValue, which
 * serves as the denominator. Choosing a numerator, or changing Column, PossibleColumns,
 * Restriction or BasisRange, reruns Recalculate, which refreshes NumeratorValue, Result and
 * ValuesForBattery. Apply copies the outcome into ResultItem and hides the dialog; Cancel only
 * hides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teldetix.Ntable.MainWizard
{
    class PartInPercent : NotifyPropertyChangedClass
    {
        private readonly IMainWizardEngine _mainWizardEngine;

        public PartInPercent(IMainWizardEngine mainWizardEngine)
        {
            _mainWizardEngine = mainWizardEngine;
        }



        private int? _excelRowNumber;
        private string _excelNamedRange;
        private double? _excelRowValue;
        private bool _excelValueIsCorrect;
        private string _column;
        private string[] _possibleColumns;
        private double? _numeratorValue;
        private double? _result;
        private FormulaItem[] _numerators;
        private FormulaItem _currentNumerator;
        private string[] _numeratorPreviewPossibleValues;
        private int _currentNumeratorIndex;
        private string _valuesForBattery;
        private string _restriction;
        private string _basisRange;

        /// <summary>
        /// A non-null row reads that row's cell value as the denominator, and null clears it. In
        /// both cases ExcelRowValue's setter reruns Recalculate. Only the preview text is
        /// announced, not this property itself.
        /// </summary>
        public int? ExcelRowNumber
        {
            get { return _excelRowNumber; }
            set
            {
                _excelRowNumber = value;

                if (this._excelRowNumber != null)
                {
                    GetDenominatorValue();
                }
                else
                {
                    ExcelRowValue = null;
                }

                this.NotifyPropertyChanged("ExcelRowNumberPreview");
            }
        }

        public string ExcelNamedRange
        {
            get
            {
                return _excelNamedRange;
            }
            // A name that the engine cannot resolve, signalled by any exception, clears the row
            // number just as null does.
            set
            {
                _excelNamedRange = value;

                if (_excelNamedRange == null)
                {
                    ExcelRowNumber = null;
                }
                else
                {
                    try
                    {
                        ExcelRowNumber = _mainWizardEngine.GetRowNumberFromNamedRange(_excelNamedRange);
                    }
                    catch
                    {
                        ExcelRowNumber = null;
                    }
                }
            }
        }

        /// <summary>
        /// For example, row 12 gives "Row 12", and no row gives null.
        /// </summary>
        public string ExcelRowNumberPreview
        {
            get
            {
                if (ExcelRowNumber != null)
                    return "Row " + ExcelRowNumber;

                return null;
            }
        }

        public double? ExcelRowValue
        {
            get { return _excelRowValue; }
            // ExcelValueIsCorrect only tracks whether a value was read. Zero counts as read,
            // although Recalculate then yields no Result.
            private set
            {
                _excelRowValue = value;
                ExcelValueIsCorrect = ExcelRowValue != null;
                NotifyPropertyChanged("ExcelRowValue");
                Recalculate();
            }
        }

        public bool ExcelValueIsCorrect
        {
            get { return _excelValueIsCorrect; }
            private set
            {
                _excelValueIsCorrect = value;
                NotifyPropertyChanged("ExcelValueIsCorrect");
            }
        }

        public string Column
        {
            get { return _column; }
            set
            {
                _column = value;
                NotifyPropertyChanged("Column");
                Recalculate();
            }
        }



        public string[] PossibleColumns
        {
            get
            {
                return _possibleColumns;
            }
            set
            {
                _possibleColumns = value;
                NotifyPropertyChanged("PossibleColumns");
                Recalculate();
            }
        }

        public double? NumeratorValue
        {
            get { return _numeratorValue; }
            private set
            {
                _numeratorValue = value;
                NotifyPropertyChanged("NumeratorValue");
            }
        }

        public double? Result
        {
            get { return _result; }
            private set
            {
                _result = value;
                NotifyPropertyChanged("Result");
            }
        }



        public FormulaItem[] Numerators
        {
            get
            {
                return _numerators;
            }
            // Rebuilds the preview list in the same order as Numerators, as "Name: range"; for
            // example, a numerator named Total with range 1 to 3 gives "Total: 1 to 3". Apply
            // relies on this alignment with CurrentNumeratorIndex. Setting Numerators does not
            // rerun Recalculate.
            set
            {

                _numerators = value;


                if (_numerators == null)
                {
                    NumeratorPreviewPossibleValues = null;
                    
                }
                else
                {
                    List<string> preview = new List<string>();

                    foreach (var n in _numerators)
                    {
                        preview.Add(n.Name + ": " + n.Range.Value);
                    }

                    NumeratorPreviewPossibleValues = preview.ToArray();
                }
            }
        }

        public FormulaItem CurrentNumerator
        {
            get { return _currentNumerator; }
            // The equality check ends the loop with CurrentNumeratorIndex: setting the item
            // updates the index, whose setter assigns the same item back, and that call stops
            // here. A value not in Numerators keeps the old index.
            set
            {
                if (_currentNumerator != value)
                {
                    _currentNumerator = value;

                    if (Numerators.Contains(value))
                    {
                        CurrentNumeratorIndex = Numerators.ToList().IndexOf(value);
                    }

                    Recalculate();
                }
            }
        }

        public string[] NumeratorPreviewPossibleValues
        {
            get { return _numeratorPreviewPossibleValues; }
            private set
            {
                _numeratorPreviewPossibleValues = value;
                NotifyPropertyChanged("NumeratorPreviewPossibleValues");
            }
        }

        public int CurrentNumeratorIndex
        {
            get { return _currentNumeratorIndex; }
            // A negative index or an empty Numerators clears CurrentNumerator; otherwise the item
            // at that index is selected. Recalculate can therefore run more than once per change.
            set
            {
                _currentNumeratorIndex = value;

                NotifyPropertyChanged("CurrentNumeratorIndex");

                if (value >= 0 && Numerators.Length > 0)
                {
                    CurrentNumerator = Numerators[value];
                }
                else
                {
                    CurrentNumerator = null;
                }

                Recalculate();
            }
        }

        public string ValuesForBattery
        {
            get
            {
                return _valuesForBattery;
            }
            set
            {
                _valuesForBattery = value;
                NotifyPropertyChanged("ValuesForBattery");
            }
        }

        /// <summary>
        /// Restriction and BasisRange both rerun Recalculate but raise no change notification.
        /// </summary>
        public string Restriction
        {
            get { return _restriction; }
            set
            {
                _restriction = value;
                Recalculate();
            }
        }

        public string BasisRange
        {
            get { return _basisRange; }
            set
            {
                _basisRange = value;
                Recalculate();
            }
        }

        /// <summary>
        /// Sets ExcelRowNumber, so the denominator is read again; ExcelNamedRange is not updated.
        /// </summary>
        public void CopyRowNumberFromExcel()
        {
            ExcelRowNumber = _mainWizardEngine.CopyRowNumberFromTable();
        }

        /// <summary>
        /// Called from the ExcelRowNumber setter only when a row is set. The value read goes
        /// through ExcelRowValue's setter, which recalculates.
        /// </summary>
        private void GetDenominatorValue()
        {
            ExcelRowValue = _mainWizardEngine.CopyCellValueFromTable(ExcelRowNumber ?? 0);
        }

        /// <summary>
        /// Without a row, it selects the table's last row; otherwise it selects the chosen row.
        /// </summary>
        public void JumpToTable()
        {
            if (ExcelRowNumber == null)
            {
                _mainWizardEngine.SelectLastRowInTable();
            }
            else
            {
                _mainWizardEngine.SelectRowInTable(ExcelRowNumber.Value);
            }
        }

        /// <summary>
        /// Each column in PossibleColumns is named "col(#1)" (for example, A becomes "A(#1)"),
        /// turned into a percentage, and then related to ExcelRowValue. Any exception, such as from
        /// a null CurrentNumerator or a Column missing from PossibleColumns, leaves Result and
        /// NumeratorValue null.
        /// </summary>
        private void Recalculate()
        {
            ValuesForBattery = null;
            Result = null;
            NumeratorValue = null;

            try
            {
                if (PossibleColumns != null && PossibleColumns.Length > 0)
                {
                    List<double?> numeratorValues = new List<double?>();
                    List<double?> resultValues = new List<double?>();

                    foreach (var col in PossibleColumns)
                    {
                        string columnName = string.Format("{0}(#1)", col);


                        double? tempResultValue = null;


                        // For regular tabulation, the value is Result1 of the numerator range
                        // divided by Result1 of BasisRange, times 100; for example, 30 and 120
                        // give 25. A null or zero denominator leaves it null. Other types take
                        // Result2 directly.
                        if (CurrentNumerator.TabulationType == TabulationType.Regular)
                        {
                            double? numerator = _mainWizardEngine.Tabulation.Calculate(columnName, CurrentNumerator.Range.Value, this.Restriction, CurrentNumerator.TabulationType).Result1;
                            
                            // Without BasisRange, regular tabulation records null for this column
                            // and skips the relation to the table value.
                            if (BasisRange == null)
                            {
                                resultValues.Add(null);

                                numeratorValues.Add(null);

                                continue;
                            }

                            double? denominator = _mainWizardEngine.Tabulation.Calculate(columnName, this.BasisRange, this.Restriction, CurrentNumerator.TabulationType).Result1;
                            

                            if (numerator != null && denominator != null && denominator != 0)
                                tempResultValue = (numerator / denominator) * 100;
                        }
                        else
                        {
                            tempResultValue = this._mainWizardEngine.Tabulation.Calculate(columnName, CurrentNumerator.Range.Value, this.Restriction, CurrentNumerator.TabulationType).Result2;
                        }

                        // NumeratorValue therefore holds this percentage, not the raw tabulated
                        // count.
                        numeratorValues.Add(tempResultValue);




                        // Relates the value to the table value as a percentage; for example, 25
                        // against 50 gives 50. A missing or zero table value gives null.
                        if (ExcelRowValue != null && ExcelRowValue != 0 && tempResultValue != null)
                        {
                            resultValues.Add((tempResultValue / ExcelRowValue) * 100);
                        }
                        else
                        {
                            resultValues.Add(null);
                        }
                    }


                    // With several columns, each value is rounded to a whole percent and null is
                    // shown as "[...]". The unrounded non-null values are summed and rounded to
                    // two places; for example, 33.3, null and 20.04 give "33% + [...] + 20% =
                    // 53.34%".
                    if (PossibleColumns.Length > 1)
                    {
                        ValuesForBattery = string.Join(" + ", resultValues.Select(v => v == null ? "[...]" : Math.Round(v.Value) + "%").ToArray());
                        ValuesForBattery += " = " + Math.Round(resultValues.Where(v => v != null).Sum(v => v.Value), 2) + "%";
                    }


                    // Result and NumeratorValue are taken from Column's position in
                    // PossibleColumns; when Column is null, they stay null.
                    if (Column != null)
                    {
                        int ind = PossibleColumns.ToList().IndexOf(Column);

                        Result = resultValues[ind];
                        NumeratorValue = numeratorValues[ind];
                    }
                }
                else
                {
                    ValuesForBattery = null;
                }
            }
            catch
            {
                Result = null;
                NumeratorValue = null;
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                NotifyPropertyChanged("Visible");
            }
        }

        private bool _visible;

        public FormulaItem ResultItem { get; set; }

        /// <summary>
        /// Copies the chosen numerator, its value and the table value into ResultItem. With a row
        /// number, the engine names that cell and its returned value is stored; without one, the
        /// stored name is cleared. The range text comes from the preview entry at
        /// CurrentNumeratorIndex, so Numerators must be set and the index must be within range.
        /// </summary>
        public void Apply()
        {
            ResultItem.PartInPercent_Numerator = this.CurrentNumerator;
            ResultItem.PartInPercent_NumeratorValue = this.NumeratorValue;

            ResultItem.PartInPercent_NamedRangeValue = this.ExcelRowValue;

            if (ExcelRowNumber == null)
            {
                ResultItem.PartInPercent_NamedRange = null;
            }
            else
            {
                ResultItem.PartInPercent_NamedRange = _mainWizardEngine.AssignNameToCell(ExcelRowNumber.Value);
            }

            ResultItem.Range.SetValue = this.NumeratorPreviewPossibleValues[this.CurrentNumeratorIndex];

            Visible = false;
        }

        /// <summary>
        /// Hides the dialog and leaves ResultItem unchanged.
        /// </summary>
        public void Cancel()
        {
            Visible = false;
        }
    }
}
