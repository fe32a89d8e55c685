/*
 * Models a wizard question made of a list of battery items, each binding one data column and a
 * label, which all share one Range field and one Restriction. One item is current at a time. The
 * Variable combo lists every item's column, and choosing an entry in it switches the current item.
 * Single-result members such as Calculate, FindCells, Abs and CanCalculate pass through to the
 * current item. Loading from a QuerySkeleton runs with _inited false so handlers hold off until
 * the data is in place. Range, restriction or column changes re-run per-item checks and raise
 * RecalculationRequired.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Teldetix;
using Teldetix.Contracts.Questions;
using Teldetix.Ntable.MainWizard;

namespace Teldetix.Ntable.MainWizard
{
    class Query_Battery : Query_Base, IQuery
	{

        /// <summary>
        /// Base skeleton that the Skeleton getter overwrites with live state, so fields of a loaded
        /// skeleton that this class does not manage are carried along.
        /// </summary>
        QuerySkeleton _skeleton;

        /// <summary>
        /// Starts with exactly one item. Items.CollectionChanged is subscribed before the first Add
        /// so that item gets wired and becomes current.
        /// </summary>
        public Query_Battery(IMainWizardEngine mainWizardEngine) : base(mainWizardEngine)
        {
            Range = new SmartTextField() { ErrorIfEmpty = true, WarningIfAutoFill = true };
            Variable = new SmartComboField();
            MainDataStatus.AddSubStatus(Variable.MainDataStatus);
            Variable.ValueChanged += OnVariableChanged;
            Items = new System.Collections.ObjectModel.ObservableCollection<QueryItem_Battery>();
            Items.CollectionChanged += Items_CollectionChanged;
            // The Add raises Items_CollectionChanged, which hooks the item's events, adds its
            // status and sets it as CurrentItem.
            Items.Add(new QueryItem_Battery(mainWizardEngine, Range, Restriction));
            Range.ValueChanged += Range_ValueChanged;
            MainDataStatus.AddSubStatus(Range.MainDataStatus);

            // Range status messages feed RangeToolTip, so the tooltip is re-announced whenever
            // that message changes.
            Range.DataStatus.PropertyChanged += DataStatus_PropertyChanged;

            _inited = true;
        }
        /// <summary>
        /// Reuses the item made by the chained constructor and adds one per further entry. With
        /// zero entries the default item stays. _inited is false here, so handlers that check it
        /// return early while columns and labels load.
        /// </summary>
        public Query_Battery(IMainWizardEngine mainWizardEngine, QuerySkeleton skeleton, bool recalculate = true) : this(mainWizardEngine)
        {
            _inited = false;
            for (var i = 0; i < skeleton.Entries.Count; ++i)
            {
                if (Items.Count <= i)
                    Items.Add(new QueryItem_Battery(_mainWizardEngine, Range, Restriction));
                Items[i].Column.LoadFromSkeleton(skeleton.Entries[i].Column);
                Items[i].Label.LoadFromSkeleton(skeleton.Entries[i].Text);
            }
            // Rebuilt here because the collection handler read the columns before LoadFromSkeleton
            // filled them.
            Variable.PossibleValues =
                Items.Select(i => i.Column.Value).ToArray();
            if (Variable.PossibleValues.Length > 0)
                Variable.SetValue = Variable.PossibleValues[0];

            Range.LoadFromSkeleton(skeleton.Range_Regular);
            Restriction.Query.SetValue = skeleton.Restriction;
            _skeleton = skeleton.Clone();
            _inited = true;
            // Passing false lets the caller defer the first recalculation.
            if (recalculate)
                Recalculate();

            Range.DataStatus.PropertyChanged += DataStatus_PropertyChanged;
        }

        private void DataStatus_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Message")
            {
                NotifyPropertyChanged("RangeToolTip");
            }
        }

        /// <summary>
        /// IndexOf gives -1 for an item not in the list, and such requests are ignored.
        /// </summary>
        private void OnAddItemAfterThisRequest(QueryItem_Base item)
        {
            var index = Items.IndexOf((QueryItem_Battery)item);
            if (index >= 0)
                AddItem(index + 1);
        }

        private void OnRemoveItemRequest(QueryItem_Base item)
        {
            var index = Items.IndexOf((QueryItem_Battery)item);
            if (index >= 0)
                RemoveItem(index);
        }

        private void OnSetCurrentRequest(QueryItem_Battery item)
        {
            SetCurrent(item);
        }

        /// <summary>
        /// Keeps per-item wiring in step with the list. Each added item becomes current, so after
        /// several adds the last one is current. A removed current item is replaced by Items[0],
        /// which is read after the removal.
        /// </summary>
        void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Variable.PossibleValues = Items.Select(i => i.Column.Value).ToArray();

            if (e.NewItems != null)
                foreach (QueryItem_Battery item in e.NewItems)
                {
                    item.SelectedColumnChanged += Item_SelectedColumnChanged;
                    MainDataStatus.AddSubStatus(item.MainDataStatus);
                    CurrentItem = item;
                    item.AddItemAfterThisRequest += OnAddItemAfterThisRequest;
                    item.RemoveThisItemRequest += OnRemoveItemRequest;
                    item.SetCurrentRequest += OnSetCurrentRequest;
                }
            if (e.OldItems != null)
                foreach (QueryItem_Battery item in e.OldItems)
                {
                    item.SelectedColumnChanged -= Item_SelectedColumnChanged;
                    if (CurrentItem == item)
                    {
                        CurrentItem = Items[0];
                    }
                    MainDataStatus.RemoveSubStatus(item.MainDataStatus);
                    item.AddItemAfterThisRequest -= OnAddItemAfterThisRequest;
                    item.RemoveThisItemRequest -= OnRemoveItemRequest;
                    item.SetCurrentRequest -= OnSetCurrentRequest;
                }

            Recalculate();

            // With several items all are removable; a lone item is not. Only the last item offers
            // add-after. For example, with 3 items all can be removed and only Items[2] can add
            // after itself.
            Teldetix.AddIn.ExecIfPossibleSafeNoMessages(() =>
            {

                if(Items.Count > 1)
                {
                    foreach (var i in Items)
                    {
                        i.CanBeRemoved = true;
                    }
                }
                else
                {
                    Items[0].CanBeRemoved = false;
                }

                foreach (var i in Items)
                {
                    i.CanAddNewItemAfterThis = false;
                }
                Items[Items.Count - 1].CanAddNewItemAfterThis = true;
            });
        }

        public string RangeToolTip
        {
            get
            {
                var rangeMsg = Range.DataStatus.Message;
                // With no message, or only the empty-range message, the current item's data spread
                // is shown as a hint.
                if (rangeMsg == null || rangeMsg == "Empty argument")
                {
                    if (Items.Count > 0)
                    {
                        // CurrentItem may still be null, hence the null-conditional. For example,
                        // MinMax "1-5" yields "Max. spread of data for this question: 1-5".
                        var minMax = CurrentItem?.MinMax;
                        if (!minMax.IsNullOrEmpty())
                        {
                            rangeMsg = string.Format("Max. spread of data for this question: {0}",minMax);
                        }
                    }
                    
                }

                return rangeMsg;
            }
        }

        /// <summary>
        /// Writes items into the cached entries in order and trims any surplus. For example, 4
        /// cached entries and 2 items leave entries 0 and 1 overwritten and the list cut to 2. The
        /// type is always MultiMentionTable, and a clone is returned.
        /// </summary>
        public override QuerySkeleton Skeleton
        {
            get
            {
                if (_skeleton == null)
                    _skeleton = new QuerySkeleton();
                for (var i = 0; i < Items.Count; ++i)
                {
                    if (_skeleton.Entries.Count <= i)
                        _skeleton.Entries.Add(new QuerySkeleton.Entry());
                    _skeleton.Entries[i].Column = Items[i].Column.Skeleton;
                    _skeleton.Entries[i].Text = Items[i].Label.Skeleton;
                }
                if (_skeleton.Entries.Count > Items.Count)
                    _skeleton.Entries = _skeleton.Entries.Take(Items.Count).ToList();
                _skeleton.Range_Regular = Range.Skeleton;
                _skeleton.Restriction = Restriction.Query.Value;
                _skeleton.Type = QuestionTypesEnum.MultiMentionTable;
                return _skeleton.Clone();
            }
        }

        /// <summary>
        /// Gives each item the engine's current raw-data columns as choices before its min/max and
        /// calculation are refreshed.
        /// </summary>
        public override sealed void Recalculate()
        {
            if (!_inited) // For loading from skeleton
                return;

            Restriction.CheckRestriction();

            var columns = _mainWizardEngine.RawDataColumns;
            foreach (var item in Items)
            {                
                item.Column.PossibleValues = columns;
                item.RecalcuateMinMax();      
                item.CheckCalcAbilityAndCalc();
            }
            RecalculationRequired?.Invoke();
        }

        /// <summary>
        /// A restriction change only re-checks each item's calculation; column choices and min/max
        /// are left as they are.
        /// </summary>
        protected override void Restriction_QueryChanged(string newValue)
        {
            if (!_inited)
                return;
            Restriction.CheckRestriction();

            foreach (var item in Items)
                item.CheckCalcAbilityAndCalc();
            RecalculationRequired?.Invoke();
        }
        public System.Collections.ObjectModel.ObservableCollection<QueryItem_Battery> Items
        {
            get;
        }

        public void SetCurrent(QueryItem_Battery item)
        {
            CurrentItem = item;
        }

        /// <summary>
        /// The new item starts on the last item's column. Inserting it runs the collection handler,
        /// which makes it current. An empty copied column is flagged with "Please Choose".
        /// </summary>
        public void AddItem(int index)
        {
            var item = new QueryItem_Battery(_mainWizardEngine, Range, Restriction);
            item.Column.SetValue = Items.Last().Column.Value;
            Items.Insert(index, item);

            if (item.Column.IsEmpty)
            {
                item.Column.DataStatus.Message = "Please Choose";
            }
        }

        public void RemoveItem(int index)
        {
            Items.RemoveAt(index);
        }

        public SmartComboField Variable
        {
            get;
        }
        /// <summary>
        /// Picks the first item whose column matches, so duplicate columns resolve to the earliest
        /// item. With no match, the current item stays.
        /// </summary>
        void OnVariableChanged(string newValue)
        {
            if (newValue != CurrentItem.Column.Value)
            {
                if (Items.Any(i => i.Column.Value == newValue))
                    CurrentItem = Items.First(i => i.Column.Value == newValue);
            }
        }

        QueryItem_Battery _currentItem;
        /// <summary>
        /// Moves the MinMaxChanged subscription to the new item and shows its column in Variable.
        /// If that raises ValueChanged, OnVariableChanged finds the values equal and does nothing.
        /// </summary>
        QueryItem_Battery CurrentItem
        {
            get
            {
                return _currentItem;
            }
            set
            {
                if (_currentItem != value)
                {
                    if (_currentItem != null)
                        _currentItem.MinMaxChanged -= CurrentItem_MinMaxChanged;
                    _currentItem = value;
                    if (_currentItem != null)
                    {
                        _currentItem.MinMaxChanged += CurrentItem_MinMaxChanged;

                        Variable.SetValue = _currentItem.Column.Value;
                    }
                    RecalculationRequired?.Invoke();
                }
            }
        }

        /// <summary>
        /// Mirrors the current item's min/max and refreshes the tooltip that quotes it.
        /// </summary>
        private void CurrentItem_MinMaxChanged(string newValue)
        {
            MinMax = newValue;
            NotifyPropertyChanged("MinMax");
            NotifyPropertyChanged("RangeToolTip");
        }
        public string MinMax { get; private set; }

        /// <summary>
        /// Recomputes the changed item, rebuilds the Variable choices and re-selects the current
        /// item's column, which may have been the one that changed.
        /// </summary>
        void Item_SelectedColumnChanged(QueryItem_Battery item)
        {
            if (!_inited)
                return;
            item.RecalcuateMinMax();
            item.CheckCalcAbilityAndCalc();
            Variable.PossibleValues = Items.Select(i => i.Column.Value).ToArray();
            Variable.SetValue = CurrentItem.Column.Value;
            RecalculationRequired?.Invoke();
        }

        public event System.Action RecalculationRequired;

        public SmartTextField Range { get; }
        /// <summary>
        /// CheckRange signals a bad range by throwing. Its message becomes Range's status message,
        /// which also updates RangeToolTip through DataStatus_PropertyChanged.
        /// </summary>
        void Range_ValueChanged(string newValue)
        {
            if (!_inited)
                return;

            try
            {
                _mainWizardEngine.Tabulation.CheckRange(newValue);
                Range.IsIncorrect = false;
            }
            catch (Exception e)
            {
                Range.IsIncorrect = true;
                Range.DataStatus.Message = e.Message;
            }

            foreach (var item in Items)
                item.CheckCalcAbilityAndCalc();
            RecalculationRequired?.Invoke();
        }

        public ITabulationResult Calculate(string range, TabulationType type)
        {
            return CurrentItem.Calculate(range, type);
        }

        public RowCol[] FindCells(string range)
        {
            return CurrentItem.FindCells(range);
        }

        public double? Abs
        {
            get { return CurrentItem.Abs; }
        }

        public bool CanCalculate
        {
            get { return CurrentItem.CanCalculate; }
        }

        /// <summary>
        /// Every item runs its total check, but only the current item's result and total are
        /// returned; the others' outcomes are discarded.
        /// </summary>
        public bool CheckTotal(string[] ranges, out double? total)
        {
            var check = false;
            total = null;
            foreach (var item in Items)
            {
                if (item == CurrentItem)
                    check = item.CheckTotal(ranges, out total);
                else
                {
                    item.CheckTotal(ranges, out _);
                }
            }
            return check;
        }

        /// <summary>
        /// Only overwrites Range while it is in auto-fill mode, using the min/max range of the
        /// given ranges.
        /// </summary>
        public void FillRangeIfNeed(string[] ranges)
        {
            if (Range.AutoFill)
                Range.SetValue =
                    MainWizardEngine.Tabulation.GetMinMaxRange(ranges, null, null);
        }
        public string GetRange()
        {
            return Range.Value;
        }
        public override void SkipWarnings()
        {
            Range.SkipWarnings();
            foreach (var item in Items)
                item.SkipWarnings();
        }

        /// <summary>
        /// Columns come in item order, with duplicates kept.
        /// </summary>
        public string[] Columns
        {
            get { return Items.Select(i => i.Column.Value).ToArray(); }
        }
        public string RestrictionText
        {
            get { return Restriction.Query.Value; }
        }
    }
}
