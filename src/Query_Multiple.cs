/*
 * Builds a "multiple" question query from a list of items, each pairing a data column with a
 * label, plus a basis range and a value to count. Adding or removing items goes through the
 * collection handler, which wires each item's events and data status into this query's status.
 * Every change ends in RecalculatePercentsAndTotal, which runs an OR query over all item columns
 * within the basis range to get BaseAbs, then sets each item's Percent from its own Abs. The
 * _inited flag holds off that work while items are loaded in bulk. The Skeleton getter and the
 * loading constructor move the same fields between the query and a QuerySkeleton.
 */
using Teldetix.Contracts.Questions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Teldetix.Ntable.MainWizard
{
    class Query_Multiple : Query_Base
    {
        /// <summary>
        /// Cached skeleton that the Skeleton getter writes into, so fields it does not set keep the
        /// values loaded by the skeleton constructor.
        /// </summary>
        private QuerySkeleton _skeleton;
        /// <summary>
        /// BasisRange and ValueToCount must not be empty, and their statuses feed this query's
        /// status; ValueToCountRange has no status of its own and is passed to every item.
        /// </summary>
        public Query_Multiple(IMainWizardEngine mainWizardEngine)
            : base(mainWizardEngine)
        {
            BasisRange = new SmartTextField() { ErrorIfEmpty = true, WarningIfAutoFill = true };
            BasisRange.ValueChanged += BasisRange_ValueChanged;
            MainDataStatus.AddSubStatus(BasisRange.MainDataStatus);

            ValueToCount = new SmartTextField() { ErrorIfEmpty = true, WarningIfAutoFill = true };
            ValueToCount.ValueChanged += ValueToCount_ValueChanged;
            MainDataStatus.AddSubStatus(ValueToCount.MainDataStatus);

            ValueToCountRange = new SmartTextField() { WarningIfAutoFill = false };

            // The handler is attached before the first Add so the starting item is wired like any
            // later one and is marked as not removable.
            var items = new ObservableCollection<QueryItem_Multiple>();
            items.CollectionChanged += Items_CollectionChanged;
            Items = items;

            items.Add(new QueryItem_Multiple(mainWizardEngine, ValueToCountRange, Restriction));
            _inited = true;
        }

        /// <summary>
        /// Runs the basic constructor first, so one item already exists: entry 0 reuses it and
        /// later entries append new items; a skeleton with 3 entries yields items 0, 1 and 2. With
        /// no entries, the single empty item stays.
        /// </summary>
        public Query_Multiple(IMainWizardEngine mainWizardEngine, Teldetix.Contracts.Questions.QuerySkeleton skeleton, bool recalculate = true)
            : this(mainWizardEngine)
        {
            _inited = false;

            for (int c = 0; c < skeleton.Entries.Count; c++)
            {
                if (Items.Count <= c)
                {
                    Items.Add(new QueryItem_Multiple(_mainWizardEngine, ValueToCountRange, Restriction));
                }

                Items[c].Column.LoadFromSkeleton(skeleton.Entries[c].Column);
                Items[c].Label.LoadFromSkeleton(skeleton.Entries[c].Text);
                Items[c].InitCheckingForEmptyRows();
            }

            BasisRange.LoadFromSkeleton(skeleton.Range_Multiple);
            Restriction.Query.SetValue = skeleton.Restriction;

            _skeleton = skeleton.Clone();

            // _inited must be true before the explicit ValueToCount call, because that handler
            // returns at once otherwise and ValueToCountRange would never be derived from the
            // loaded value.
            _inited = true;

            ValueToCount.LoadFromSkeleton(skeleton.ValueToCount_Multiple);
            ValueToCount_ValueChanged(ValueToCount.Value, recalculate);

            if (recalculate)
            {
                Recalculate();
            }
        }

        /// <summary>
        /// Inserts the new item directly after the one that asked; an item not found in the list
        /// (index -1) is ignored.
        /// </summary>
        private void OnAddItemAfterThisRequest(QueryItem_Base item)
        {
            var index = Items.IndexOf((QueryItem_Multiple)item);
            if (index >= 0)
            {
                AddItem(index + 1);
            }
        }

        /// <summary>
        /// Removal goes through RemoveItem, so the collection handler unhooks the item; an unknown
        /// item is ignored.
        /// </summary>
        private void OnRemoveItemRequest(QueryItem_Base item)
        {
            var index = Items.IndexOf((QueryItem_Multiple)item);
            if (index >= 0)
            {
                RemoveItem(index);
            }
        }

        /// <summary>
        /// New items get their events, status and a first calculation; removed items lose their
        /// events and status so they no longer affect this query.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (QueryItem_Multiple i in e.NewItems)
                {
                    i.SelectedColumnChanged += Item_SelectedColumnChanged;
                    i.Range.WarningIfAutoFill = false;
                    MainDataStatus.AddSubStatus(i.MainDataStatus);
                    i.CheckCalcAbilityAndCalc();

                    i.AddItemAfterThisRequest += OnAddItemAfterThisRequest;
                    i.RemoveThisItemRequest += OnRemoveItemRequest;
                }
            }

            if (e.OldItems != null)
            {
                foreach (QueryItem_Multiple i in e.OldItems)
                {
                    i.SelectedColumnChanged -= Item_SelectedColumnChanged;
                    MainDataStatus.RemoveSubStatus(i.MainDataStatus);

                    i.AddItemAfterThisRequest -= OnAddItemAfterThisRequest;
                    i.RemoveThisItemRequest -= OnRemoveItemRequest;
                }
            }

            // Returns at once while _inited is false, so bulk loads do not recompute the base
            // after every single item.
            RecalculatePercentsAndTotal();

            Teldetix.AddIn.ExecIfPossibleSafeNoMessages(() =>
            {
                // With more than one item every item can be removed; with exactly one it cannot,
                // so the list is not emptied through the items. Zero items, as during ClearItems,
                // changes nothing.
                if (Items.Count > 1)
                {
                    foreach (var item in Items)
                    {
                        item.CanBeRemoved = true;
                    }
                }
                else if (Items.Count == 1)
                {
                    Items[0].CanBeRemoved = false;
                }
            });
        }

        #region skeleton
        public override QuerySkeleton Skeleton
        {
            get
            {
                if (_skeleton == null)
                {
                    _skeleton = new QuerySkeleton();
                }

                // Grows the entries to match the items, then overwrites column and text; entries
                // past the item count are cut off, so 4 entries and 2 items keep only entries 0
                // and 1.
                for (int c = 0; c < Items.Count; c++)
                {
                    if (_skeleton.Entries.Count <= c)
                    {
                        _skeleton.Entries.Add(new QuerySkeleton.Entry());
                    }

                    _skeleton.Entries[c].Column = Items[c].Column.Skeleton;
                    _skeleton.Entries[c].Text = Items[c].Label.Skeleton;
                }

                if (_skeleton.Entries.Count > Items.Count)
                {
                    _skeleton.Entries = _skeleton.Entries.Take(Items.Count).ToList();
                }

                _skeleton.Range_Multiple = BasisRange.Skeleton;
                _skeleton.ValueToCount_Multiple = ValueToCount.Skeleton;
                _skeleton.Restriction = Restriction.Query.Value;
                _skeleton.Type = Teldetix.Contracts.Questions.QuestionTypesEnum.Multiple;

                return _skeleton.Clone();
            }
        }
        #endregion

        #region overriden
        /// <summary>
        /// Every item gets the raw data columns with an empty string in front as its choices, so a
        /// column can be left unset; RawDataColumns ["A","B"] gives ["","A","B"].
        /// </summary>
        public sealed override void Recalculate()
        {
            if (!_inited)
            {
                return;
            }

            Restriction.CheckRestriction();

            var allowedColumns = new[] { "" }.Concat(_mainWizardEngine.RawDataColumns).ToArray();
            foreach (var item in Items)
            {
                item.Column.PossibleValues = allowedColumns;
                item.CheckCalcAbilityAndCalc();
            }
            RecalculatePercentsAndTotal();
        }

        /// <summary>
        /// Same as Recalculate but keeps each item's column choices as they are.
        /// </summary>
        protected override void Restriction_QueryChanged(string newValue)
        {
            if (!_inited)
            {
                return;
            }

            Restriction.CheckRestriction();

            foreach (var item in Items)
            {
                item.CheckCalcAbilityAndCalc();
            }
            RecalculatePercentsAndTotal();
        }
        #endregion

        #region items
        public ObservableCollection<QueryItem_Multiple> Items { get; }

        /// <summary>
        /// The new item takes the column of the last item, not of the item before index, so Items
        /// must not be empty here.
        /// </summary>
        public QueryItem_Multiple AddItem(int index)
        {
            var item = new QueryItem_Multiple(_mainWizardEngine, ValueToCountRange, Restriction);
            item.Column.SetValue = Items.Last().Column.Value;
            Items.Insert(index, item);

            // An empty column gets a prompt message in its data status.
            if (item.Column.IsEmpty)
            {
                item.Column.DataStatus.Message = "Please Choose";
            }

            return item;
        }

        public void RemoveItem(int index)
        {
            Items.RemoveAt(index);
        }

        /// <summary>
        /// The base query is built from all item columns, so one column change needs both the item
        /// and the base recomputed.
        /// </summary>
        private void Item_SelectedColumnChanged(QueryItem_Multiple item)
        {
            if (!_inited)
            {
                return;
            }

            item.CheckCalcAbilityAndCalc();
            RecalculatePercentsAndTotal();
        }
        #endregion

        #region Basis
        public SmartTextField BasisRange { get; }
        /// <summary>
        /// The basis range only feeds the base query, so only BaseAbs and the percents are
        /// recomputed.
        /// </summary>
        private void BasisRange_ValueChanged(string newValue)
        {
            RecalculatePercentsAndTotal();
        }
        #endregion

        #region TotalValue
        public SmartTextField ValueToCount { get; }
        private void ValueToCount_ValueChanged(string newValue)
        {
            ValueToCount_ValueChanged(newValue, true);
        }

        /// <summary>
        /// Turns a single value into a closed range, "3" giving "3 to 3", and checks it with the
        /// tabulation. An empty or invalid value sets the shared range to null; an invalid one also
        /// marks ValueToCount incorrect with the exception text.
        /// </summary>
        private void ValueToCount_ValueChanged(string newValue, bool recalculate)
        {
            if (!_inited)
            {
                return;
            }

            if (ValueToCount.IsEmpty)
            {
                ValueToCountRange.SetValue = null;
            }
            else
            {
                var newRange = newValue + " to " + newValue;
                try
                {
                    _mainWizardEngine.Tabulation.CheckRange(newRange);
                    ValueToCount.IsIncorrect = false;
                    ValueToCountRange.SetValue = newRange;
                }
                catch (Exception ex)
                {
                    ValueToCount.IsIncorrect = true;
                    ValueToCount.DataStatus.Message = ex.Message;
                    ValueToCountRange.SetValue = null;
                }
            }

            // Each item reads the shared ValueToCountRange, so all of them recompute before the
            // percents.
            if (recalculate)
            {
                foreach (var item in Items)
                {
                    item.CheckCalcAbilityAndCalc();
                }
                this.RecalculatePercentsAndTotal();
            }
        }

        /// <summary>
        /// Derived only from ValueToCount and shared by every item.
        /// </summary>
        private SmartTextField ValueToCountRange { get; }
        #endregion

        #region BaseAbs
        private double? _baseAbs;
        public double? BaseAbs
        {
            get
            {
                return _baseAbs;
            }
            private set
            {
                if (_baseAbs != value)
                {
                    _baseAbs = value;
                    NotifyPropertyChanged("BaseAbs");
                }
            }
        }

        private RowCol[] _locationsOfAllBaseCells;

        /// <summary>
        /// Filled on first read and reset to null by RecalculatePercentsAndTotal. A null or zero
        /// base, or a failed lookup, gives an empty array, so this getter never returns null.
        /// </summary>
        public RowCol[] LocationsOfAllBaseCells
        {
            get
            {
                if (_locationsOfAllBaseCells == null)
                {
                    if (BaseAbs == null || BaseAbs == 0)
                    {
                        _locationsOfAllBaseCells = new RowCol[0];
                    }
                    else
                    {
                        try
                        {
                            _locationsOfAllBaseCells = _mainWizardEngine.Tabulation.FindCells(BasisQuery, Restriction.Query.Value);
                        }
                        catch
                        {
                            _locationsOfAllBaseCells = new RowCol[0];
                        }
                    }
                }

                return _locationsOfAllBaseCells;
            }
        }
        #endregion

        #region calculation
        /// <summary>
        /// Three failures each end with BaseAbs null and every Percent null: no valid column, a
        /// basis range the tabulation rejects, or an exception in the calculation.
        /// </summary>
        private void RecalculatePercentsAndTotal()
        {
            if (!_inited)
            {
                return;
            }

            // The cached cell locations depend on the base query, so they are dropped before
            // anything else.
            _locationsOfAllBaseCells = null;

            if (!_mainWizardEngine.HasValidColumn)
            {
                BasisRange.IsIncorrect = true;
                BasisRange.DataStatus.Message = "There is no Valid? column in Rawdata worksheet.";
                BaseAbs = null;
                foreach (var item in Items)
                {
                    item.Percent = null;
                }

                return;
            }

            try
            {
                _mainWizardEngine.Tabulation.CheckRange(BasisRange.Value);
                BasisRange.IsIncorrect = false;
            }
            catch (Exception ex)
            {
                BasisRange.IsIncorrect = true;
                BasisRange.DataStatus.Message = ex.Message;
                BaseAbs = null;
                foreach (var item in Items)
                {
                    item.Percent = null;
                }

                return;
            }


            try
            {
                var result = _mainWizardEngine.Tabulation.CalculateFullQueryRegular(BasisQuery, Restriction.Query.Value);
                BaseAbs = result.Result1;

                // A zero or null base leaves the percents null and avoids dividing by zero.
                if (BaseAbs == 0 || BaseAbs == null)
                {
                    foreach (var item in Items)
                    {
                        item.Percent = null;
                    }
                }
                else
                {
                    foreach (var item in Items)
                    {
                        // Abs 30 with BaseAbs 120 gives 25; a null Abs gives a null Percent.
                        item.Percent = item.Abs / BaseAbs * 100;
                    }
                }
            }
            catch
            {
                BaseAbs = null;
                foreach (var item in Items)
                {
                    item.Percent = null;
                }

                return;
            }
        }
        #endregion

        #region misc
        /// <summary>
        /// Builds "$column(range)" for each item whose column is not blank and joins them with " OR
        /// "; columns Q1 and Q2 with range "1 to 5" give "$Q1(1 to 5) OR $Q2(1 to 5)". With no such
        /// items the result is an empty string.
        /// </summary>
        private string BasisQuery
        {
            get
            {
                var parts = new List<string>();
                foreach (var item in Items)
                {
                    if (!string.IsNullOrWhiteSpace(item.Column.Value))
                    {
                        var query = "$" + item.Column.Value + "(" + BasisRange.Value + ")";
                        parts.Add(query);
                    }
                }
                return String.Join(" OR ", parts);
            }
        }

        /// <summary>
        /// LocationsOfAllBaseCells reads the cells again after a recalculation and otherwise
        /// returns the cached array.
        /// </summary>
        public void SelectCellsBase()
        {
            if (LocationsOfAllBaseCells != null)
            {
                _mainWizardEngine.SelectCells(LocationsOfAllBaseCells);
            }
        }

        public void CopyExcelSelection()
        {
            // The rows are read before the items are removed, so a failed or empty selection
            // leaves the query as it was.
            var rows = _mainWizardEngine.GetValuesRowsFromExcel();
            if (rows.Count == 0)
            {
                return;
            }

            // Handlers skip recalculation for each added item, and the finally block turns this
            // back on even if reading a row throws.
            _inited = false;

            ClearItems();
            try
            {
                foreach (var r in rows)
                {
                    var item = new QueryItem_Multiple(_mainWizardEngine, ValueToCountRange, Restriction);
                    // Column 1 of a row is the label, column 2 a basis query, and column 0 the
                    // fallback column name.
                    item.Label.SetValue = r[1].Text;

                    var basisQuery = r[2].Text;

                    if (!string.IsNullOrEmpty(basisQuery))
                    {
                        // Only the text before the first "(" is kept, trimmed, so "Q1 (1 to 5)"
                        // sets the column to "Q1".
                        item.Column.SetValue = basisQuery.Contains("(") ? basisQuery.Split('(')[0].Trim() : basisQuery;
                    }
                    else
                    {
                        item.Column.SetValue = r[0].Text;
                    }

                    Items.Add(item);
                }
            }
            finally
            {
                _inited = true;
            }

            RecalculatePercentsAndTotal();
        }

        /// <summary>
        /// Removes items one at a time from the end so each removal reports its OldItems; Clear
        /// would raise a Reset event with no OldItems, leaving handlers and sub-statuses attached.
        /// </summary>
        private void ClearItems()
        {
            while (Items.Count > 0)
            {
                Items.RemoveAt(Items.Count - 1);
            }
        }

        /// <summary>
        /// Passes the skip on to both input fields and to every item.
        /// </summary>
        public override void SkipWarnings()
        {
            ValueToCount.SkipWarnings();
            BasisRange.SkipWarnings();
            foreach (var item in Items)
            {
                item.SkipWarnings();
            }
        }

        #endregion
    }
}
