/*
 * Holds the editable grid of value rows for a question, where each row has a code, a label and a
 * range, and keeps each row's tabulated figures and the overall total current. Rows arrive through
 * the constructors, CopySelectionFromExcel or Paste. Each bulk path clears _inited while it edits,
 * restores it afterwards and then calls Recalculate once. Recalculate asks the Query to fill
 * missing ranges and then hands one batch of work to a ProcCallCombiner: per-item recalculation,
 * the total and its status, the percentage of the query's Abs, and for open questions the
 * parent/child plausibility checks. Skeleton writes the rows back out.
 */
using Teldetix.Contracts.Questions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Teldetix.Ntable.MainWizard
{
    class Values : BaseGrid<ValueItem>
    {
        public Values(IMainWizardEngine mainWizardEngine) :
            base(mainWizardEngine)
        {
            TotalDataStatus = new DataStatus();
            MainDataStatus.AddSubStatus(TotalDataStatus);
            // The default grid starts with three blank rows.
            for (int i = 0; i < 3; i++)
            {
                Items.Add(new ValueItem(mainWizardEngine));
            }
            // Recalculate does nothing while _inited is false, so setting it last marks the grid
            // as ready for recalculation.
            this._inited = true;
        }

        public Values(IMainWizardEngine mainWizardEngine, ValuesSkeleton skeleton) :
            base(mainWizardEngine)
        {
            TotalDataStatus = new DataStatus();
            MainDataStatus.AddSubStatus(TotalDataStatus);
            // One blank row is added first, then the reversed entries are each inserted at index
            // 0, so they end up in their original order above the trailing blank row. For example,
            // entries A, B give [blank], then [B, blank], then [A, B, blank].
            Items.Add(new ValueItem(mainWizardEngine));
            foreach (var entry in skeleton.Entries.ToArray().Reverse().ToArray())
            {
                Items.Insert(0, new ValueItem(mainWizardEngine, entry));
            }
            this._inited = true;
        }

        private double? _abs,
            _percent;
        public double? Abs
        {
            get
            {
                return _abs;
            }
            private set
            {
                // Nullable comparison treats null == null as equal, so assigning null twice raises
                // no second notification.
                if (_abs != value)
                {
                    _abs = value;
                    NotifyPropertyChanged("Abs");
                }
            }
        }

        public double? Percent 
        {
            get
            {
                return _percent;
            }
            private set
            {
                if (_percent != value)
                {
                    _percent = value;
                    NotifyPropertyChanged("Percent");
                }
            }
        }

        public DataStatus TotalDataStatus
        {
            get;
            private set;
        }

        public void SelectCells()
        {
            // Nothing is selected while the query cannot calculate. Otherwise every item's cell
            // locations are gathered, skipping items with none, and selected in one call.
            if (Query.CanCalculate)
            {
                var cells = new List<RowCol>();
                foreach (var v in Items)
                {
                    if (v.LocationsOfAllCells != null)
                    {
                        cells.AddRange(v.LocationsOfAllCells);
                    }
                }
                _mainWizardEngine.SelectCells(cells.ToArray());
            }
        }

        /// <summary>
        /// RangeChanged is hooked on added rows and unhooked from removed ones so that removed rows
        /// stop triggering recalculation. During bulk edits the _inited guard turns the Recalculate
        /// call below into a no-op.
        /// </summary>
        protected override void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.Items_CollectionChanged(sender, e);
            if (e.NewItems != null)
            {
                foreach (ValueItem valueItem in e.NewItems)
                {
                    valueItem.RangeChanged += Item_RangeChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (ValueItem valueItem in e.OldItems)
                {
                    valueItem.RangeChanged -= Item_RangeChanged;
                }
            }
            Recalculate();
        }

        void Item_RangeChanged(ValueItem item)
        {
            Recalculate();            
        }

        public void CopySelectionFromExcel()
        {
            try
            {
                // Clearing _inited stops row and collection events from recalculating during the
                // import. The finally block restores it even on the early return, but that path
                // skips the Recalculate at the end.
                _inited = false;
                List<ExcelCellStruct[]> valuesAndRanges;
                
                try
                {
                    valuesAndRanges = _mainWizardEngine.GetValuesRowsFromExcel();
                }
                catch (Errors.TooMuchRowsAreSelectedException ex)
                {
                    MessageBox.Show(ex.Message, "Selection Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                RemoveAllItems();                
                
                foreach (var rowStruct in valuesAndRanges)
                {
                    // Each workbook row is written into whatever item is currently last in the
                    // grid. The cell columns are 0 for the code, 1 for the label and 2 for the
                    // range.
                    var valueModel = Items.Last();
                    valueModel.Query  = Query;
                    var code = rowStruct[0];
                    valueModel.Code.SetValue = code.Text;
                    var range = rowStruct[2];
                    // A blank range cell leaves the item's range as it is, so FillRangesForOpen
                    // can still fill it.
                    if (!String.IsNullOrWhiteSpace(range.Text))
                    {
                        valueModel.Range.SetValue = range.Text;
                    }
                    valueModel.Range.TurnOffAutoFillIfNotEmpty();
                    valueModel.CodeBold = code.Bold;
                    valueModel.CodeItalic = code.Italic;
                    var label = rowStruct[1];
                    valueModel.Label.SetValue = label.Text;
                    valueModel.LabelBold = label.Bold;
                    valueModel.LabelItalic = label.Italic;
                }
                // Ranges are filled only after every row is in place, because a header's range is
                // built from the rows beneath it.
                FillRangesForOpen();
            }
            finally
            {
                _inited = true;
            }
            Recalculate();
        }

        public override void Paste(List<string[]> cells, int startRowIndex, int columnIndex)
        {
            try
            {
                _inited = false;
                // A paste counts as multi-column if any row has more than one cell or the target
                // column is past the range column (2). Such a paste is laid out as code, label,
                // range from column 0. For example, one cell per row into column 1 sets only
                // labels, while two cells per row set code and label.
                bool multicolumn = cells.Any(r => r.Length > 1) || columnIndex > 2;
                for (int i = 0; i < cells.Count; i++)
                {
                    // Items must already hold at least startRowIndex + cells.Count rows.
                    var valueModel = Items[startRowIndex + i];
                    if (multicolumn)
                    {
                        // All three fields are cleared first so that a short pasted row does not
                        // keep the label or range from a previous value.
                        valueModel.Code.SetValue = null;
                        valueModel.Label.SetValue = null;
                        valueModel.Range.SetValue = null;
                        valueModel.Code.SetValue = cells[i][0];
                        if (cells[i].Length >= 2)
                        {
                            if (cells[i].Length >= 3 &&
                                !string.IsNullOrWhiteSpace(cells[i][2]))
                            {
                                valueModel.Range.SetValue = cells[i][2];
                            }
                            // The range was just cleared, so it is non-empty only if the third
                            // cell supplied one.
                            if (!valueModel.Range.IsEmpty)
                            {
                                valueModel.Range.TurnOffAutoFillIfNotEmpty();
                            }
                            valueModel.Label.SetValue = cells[i][1];
                        }
                    }
                    else
                    {
                        switch (columnIndex)
                        {
                            case 0:
                                valueModel.Code.SetValue = cells[i][0];
                                break;
                            case 1:
                                valueModel.Label.SetValue = cells[i][0];
                                break;
                            case 2:
                                valueModel.Range.SetValue = cells[i][0];
                                valueModel.Range.TurnOffAutoFillIfNotEmpty();
                                break;
                            // Column indexes above 2 never reach this switch, because they force
                            // the multi-column path.
                            default:
                                break;
                        }
                    }
                }
                FillRangesForOpen();                
            }
            finally
            {
                _inited = true;
            }
            Recalculate();
        }

        public override IQuery Query
        {
            get
            {
                return base.Query;
            }
            set
            {
                // The subscription moves from the old query to the new one so that only the
                // current query triggers recalculation. The value must be non-null, because the
                // handler is attached without a check.
                if (base.Query != null)
                {
                    base.Query.RecalculationRequired -= Recalculate;
                }
                base.Query = value;
                base.Query.RecalculationRequired += Recalculate;
                Recalculate();                
            }
        }

        ProcCallCombiner _procCallRecalculate = new ProcCallCombiner();
        private void Recalculate()
        {
            // Recalculation is skipped without a query, during bulk edits (_inited false), or
            // while DontRecalculate is set. FillRangeIfNeed runs right away, and the rest is
            // handed to the combiner.
            if (Query == null || !_inited || DontRecalculate)
            {
                return;
            }
            Query.FillRangeIfNeed(RangesStrings);
            Action recalculate = () =>
            {
                foreach (var item in Items.ToArray())
                {
                    item.Recalculate();
                }
                double? absTotal;
                var totalMatches = Query.CheckTotal(RangesStrings, out absTotal);
                Abs = absTotal;
                TotalDataStatus.Status = totalMatches ? DataStatus.StatusTypes.Success : DataStatus.StatusTypes.Error;
                // Percent is this grid's Abs as a share of the query total: for example, 30 of 120
                // gives 25. A zero or missing query total, or a null Abs, gives null instead of a
                // division.
                if (Query.Abs != 0 && Query.Abs != null)
                {
                    Percent = (Abs / Query.Abs) * 100;
                }
                else
                {
                    Percent = null;
                }
                // This runs last so the plausibility checks see the item values just recalculated.
                CheckRoutineForOpen();
            };
            _procCallRecalculate.ProcExecInMainThreadSafe(recalculate, TimeSpan.FromMilliseconds(300));
        }

        string[] RangesStrings
        {
            get
            {
                // Rows with empty ranges are left out, so the totals only consider rows that name
                // a range.
                return Items.Select(i => i.Range).Where(r => !r.IsEmpty).Select(r => r.Value).ToArray();
            }
        }            
        

        protected override ValueItem GetNewItem()
        {
            return new ValueItem(_mainWizardEngine);
        }

        QuestionTypesEnum _type;
        public QuestionTypesEnum Type
        {
            get
            {
                return _type;
            }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    NotifyPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// For open questions, each header row (GrayLevel &gt; 0) whose range is empty or
        /// auto-filled gets the ranges of the rows beneath it, joined with "; ". The scan steps
        /// over nested headers with a larger GrayLevel but keeps their rows, and stops at the next
        /// header of equal or smaller level. Codes listed in CodesNotOvercode are left out. For
        /// example, a level-1 header, rows 1to1 and 2to2, a level-2 header, row 3to3, then another
        /// level-1 header gives "1to1; 2to2; 3to3". The caller's _inited is restored afterwards.
        /// </summary>
        void FillRangesForOpen()
        {
            bool saveInited = _inited;
            try
            {
                _inited = false;
                if (Type != QuestionTypesEnum.Open)
                {
                    return;
                }                

                for (int i = 0; i < Items.Count; i++)
                {
                    var item = Items[i];
                    if (item.GrayLevel > 0)
                    {
                        if (item.Range.IsEmpty || item.Range.AutoFill)
                        {
                            var rangeStrings = new List<string>();
                            for (int j = i + 1; j < Items.Count; j++)
                            {
                                var jItem = Items[j];
                                if (jItem.GrayLevel > 0)
                                {
                                    if (item.GrayLevel < jItem.GrayLevel)
                                    {
                                        continue;
                                    }
                                    break;
                                }
                                if (!jItem.Range.IsEmpty && 
                                    !IsCode95To99(jItem.Range.Value))
                                {
                                    rangeStrings.Add(jItem.Range.Value);
                                }
                            }
                            if (rangeStrings.Count > 0)
                            {
                                item.Range.SetValue = String.Join("; ", rangeStrings);
                                item.Range.TurnOnAutoFill();
                            }
                        }
                    }
                }
            }
            finally
            {
                _inited = saveInited;
            }
        }

        /// <summary>
        /// Runs only once the grid is ready and only for open questions. All statuses are first
        /// reset to success, so errors from an earlier pass do not linger.
        /// </summary>
        void CheckRoutineForOpen()
        {
            if (!_inited)
            {
                return;
            }

            if (Type != QuestionTypesEnum.Open)
            {
                return;
            }

            foreach (ValueItem item in Items)
            {
                item.AbsDataStatus.Status = DataStatus.StatusTypes.Success;
            }

            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                if (item.GrayLevel > 0)
                {
                    // The children are collected by the same scan as in FillRangesForOpen, so rows
                    // under nested headers also count toward the outer header. Rows with excluded
                    // codes are ignored, and a missing Abs counts as 0.
                    double childrenSum = 0;
                    for (int j = i + 1; j < Items.Count; j++)
                    {
                        var jItem = Items[j];
                        if (jItem.GrayLevel > 0)
                        {
                            if (item.GrayLevel < jItem.GrayLevel)
                            {
                                continue;
                            }
                            break;
                        }
                        if (!IsCode95To99(jItem.Range.Value))
                        {
                            childrenSum += jItem.Abs ?? 0;
                            // Any child value above its header's value is flagged; for example, a
                            // child of 60 under a header of 50 is marked as an error.
                            if (jItem.Abs > item.Abs &&
                                jItem.Abs != null &&
                                item.Abs != null)
                            {
                                jItem.AbsDataStatus.Status = DataStatus.StatusTypes.Error;
                                jItem.AbsDataStatus.Message = "Plausibility check:  this item's value should be equal to or less than its parent's value.";
                            }
                        }
                    }
                    // A header whose value exceeds the sum of its children is flagged. For
                    // example, a header of 50 with children 20 and 25 (sum 45) is marked as an
                    // error.
                    if (item.Abs > childrenSum && item.Abs != null)
                    {
                        item.AbsDataStatus.Status = DataStatus.StatusTypes.Error;
                        item.AbsDataStatus.Message = "Plausibility check:  the value of this item should be equal to or less than the sum of its children.";
                    }                                        
                }
            }
        }

        /// <summary>
        /// For open questions, each label is rebuilt with a space indent. A header at level n is
        /// indented by n - 1, and the plain rows after it are indented by n. A row whose range is
        /// an excluded code gets no indent and resets the level to 0, so following plain rows are
        /// unindented until the next header. Labels are trimmed before the prefix is added, so
        /// repeated calls do not stack indents. Ranges are refilled afterwards.
        /// </summary>
        public void SetIndentsForOpen()
        {
            if (Type != QuestionTypesEnum.Open)
            {
                return;
            }

            int prevGrayLevel = 0;
            foreach (var item in Items)
            {
                string spaceIndent;
                if (item.GrayLevel > 0)
                {
                    prevGrayLevel = item.GrayLevel;
                    spaceIndent = _mainWizardEngine.ConvertIndentsToSpaces(prevGrayLevel - 1);
                }
                else
                {
                    spaceIndent = _mainWizardEngine.ConvertIndentsToSpaces(prevGrayLevel);
                }
                if (IsCode95To99(item.Range.Value))
                {
                    prevGrayLevel = 0;
                    spaceIndent = "";
                }
                if (item.Label.Value != null)
                {
                    item.Label.SetValue = spaceIndent + item.Label.Value.Trim();
                }
            }
            FillRangesForOpen();
        }

        /// <summary>
        /// Matches the range against "{code}to{code}" for each code in CodesNotOvercode; for
        /// example, 98 is compared with "98to98". A null range never matches, and a comparison that
        /// throws counts as no match for that code.
        /// </summary>
        bool IsCode95To99(string range)
        {
            if (range == null)
            {
                return false;
            }
            foreach (int code in _mainWizardEngine.TableSettings.CodesNotOvercode)
            {
                try
                {
                    if (MainWizardEngine.Tabulation.AreRangesEqual(range, String.Format("{0}to{0}", code)))
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        public ValuesSkeleton Skeleton
        {
            get
            {
                ValuesSkeleton valuesSkeleton = new ValuesSkeleton();
                Func<ValueItem, bool> isValueItemModelEmpty = item =>
                    item.Code.IsEmpty && item.Label.IsEmpty && item.Range.IsEmpty;

                // Entries run from the first row through the last non-empty one: blank rows before
                // it are kept and trailing blank rows are dropped. An all-blank grid yields no
                // entries.
                if (Items.Any(i => !isValueItemModelEmpty(i)))
                {
                    var lastIndex = Items.IndexOf(Items.Last(i => !isValueItemModelEmpty(i)));
                    for (int i = 0; i <= lastIndex; i++)
                    {
                        var item = Items[i];
                        valuesSkeleton.Entries.Add(new ValuesSkeleton.Entry()
                        {
                            Code = item.Code.Value,
                            CodeBold = item.CodeBold,
                            CodeItalic = item.CodeItalic,
                            Range = item.Range.Skeleton,
                            Text = item.Label.Skeleton,
                            TextBold = item.LabelBold,
                            TextItalic = item.LabelItalic,
                            TextGrayLevel = item.GrayLevel
                        });
                    }
                }                
                return valuesSkeleton;
            }
        }
    }
}
