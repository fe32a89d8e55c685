using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Teldetix.Contracts.Questions;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// The formula rows of a question (nets and percent-of-row values), counted by
    /// the question's query. Every row recalculates when the query asks for it.
    /// </summary>
    internal class Formulas : BaseGrid<FormulaItem>
    {
        #region private_fields

        private bool _showOverview;
        private PartInPercent _partInPercent;

        #endregion private_fields

        #region constructors

        public Formulas(IMainWizardEngine mainWizardEngine)
            : base(mainWizardEngine)
        {
            PartInPercent = new PartInPercent(mainWizardEngine);
            Items.Add(GetNewItem());
            _inited = true;
        }

        /// <summary>
        /// Saved rows are followed by one empty row. A missing skeleton gives just the empty row.
        /// </summary>
        public Formulas(IMainWizardEngine mainWizardEngine, FormulasSkeleton skeleton)
            : base(mainWizardEngine)
        {
            PartInPercent = new PartInPercent(mainWizardEngine);
            var entries = skeleton?.Entries ?? new List<FormulasSkeleton.Entry>();
            foreach (var entry in entries)
            {
                Items.Add(new FormulaItem(mainWizardEngine, entry));
            }
            // Numerators can point at later rows, so they are resolved once all rows exist.
            for (int i = 0; i < entries.Count; i++)
            {
                var numerator = FindSavedNumerator(entries[i], i);
                if (numerator != null)
                {
                    Items[i].RestorePartInPercentNumerator(numerator);
                }
            }
            Items.Add(GetNewItem());
            _inited = true;
        }

        #endregion constructors

        #region public_properties

        /// <summary>
        /// Every row follows the query: a change of the query or of its results recalculates
        /// them all.
        /// </summary>
        public override IQuery Query
        {
            get
            {
                return base.Query;
            }
            set
            {
                if (base.Query != null)
                {
                    base.Query.RecalculationRequired -= RecalculateItems;
                }
                base.Query = value;
                if (value != null)
                {
                    value.RecalculationRequired += RecalculateItems;
                }
                RecalculateItems();
            }
        }

        /// <summary>
        /// True for a battery, whose table has an overview that rows can be shown in.
        /// </summary>
        public bool ShowOverview
        {
            get { return _showOverview; }
            set
            {
                if (_showOverview == value)
                {
                    return;
                }
                _showOverview = value;
                foreach (var item in Items)
                {
                    item.ShowOverview = value;
                }
                NotifyPropertyChanged("ShowOverview");
            }
        }

        /// <summary>
        /// The percent-of-row dialog's model, shared by all rows.
        /// </summary>
        public PartInPercent PartInPercent
        {
            get { return _partInPercent; }
            private set
            {
                _partInPercent = value;
                NotifyPropertyChanged("PartInPercent");
            }
        }

        /// <summary>
        /// Rows up to the last non-empty one; a numerator is saved as its index among them and by
        /// its name.
        /// </summary>
        public FormulasSkeleton Skeleton
        {
            get
            {
                var skeleton = new FormulasSkeleton();
                var lastIndex = -1;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (!Items[i].IsEmpty)
                    {
                        lastIndex = i;
                    }
                }
                var saved = Items.Take(lastIndex + 1).ToList();
                foreach (var item in saved)
                {
                    var numeratorIndex = item.PartInPercent_Numerator == null ? -1 : saved.IndexOf(item.PartInPercent_Numerator);
                    skeleton.Entries.Add(item.GetSkeleton(numeratorIndex < 0 ? (int?)null : numeratorIndex));
                }
                return skeleton;
            }
        }

        #endregion public_properties

        #region public_methods

        /// <summary>
        /// Opens the percent-of-row dialog for a row. The numerators are the other rows that have
        /// a range of their own; the columns, basis range and restriction come from the query.
        /// Numerators are set before the current numerator, and ResultItem before the dialog
        /// shows.
        /// </summary>
        public void ShowPartInPercent(FormulaItem item)
        {
            var numerators = Items.Where(i => i != item && !i.Range.IsEmpty && !i.IsPartInPercent).ToArray();
            var columns = Query?.Columns;

            PartInPercent.Numerators = numerators;
            PartInPercent.PossibleColumns = columns;
            if (columns == null || !columns.Contains(PartInPercent.Column))
            {
                PartInPercent.Column = columns?.FirstOrDefault();
            }
            PartInPercent.BasisRange = Query?.GetRange();
            PartInPercent.Restriction = Query?.RestrictionText;
            // Setting the index also sets CurrentNumerator, and clears one left by another row.
            PartInPercent.CurrentNumeratorIndex = Array.IndexOf(numerators, item.PartInPercent_Numerator);
            PartInPercent.ExcelNamedRange = item.PartInPercent_NamedRange;
            PartInPercent.ResultItem = item;
            PartInPercent.Visible = true;
        }

        #endregion public_methods

        #region protected_methods

        protected override FormulaItem GetNewItem()
        {
            return new FormulaItem(_mainWizardEngine);
        }

        protected override void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.Items_CollectionChanged(sender, e);
            if (e.NewItems != null)
            {
                foreach (FormulaItem item in e.NewItems)
                {
                    item.ShowOverview = ShowOverview;
                }
            }
        }

        #endregion protected_methods

        #region private_methods

        private void RecalculateItems()
        {
            if (!_inited)
            {
                return;
            }
            foreach (var item in Items.ToArray())
            {
                item.Recalculate();
            }
        }

        /// <summary>
        /// The saved index wins; the name is used when the index does not point at another row.
        /// </summary>
        private FormulaItem FindSavedNumerator(FormulasSkeleton.Entry entry, int ownIndex)
        {
            var index = entry.PartInPercent_NumeratorIndex;
            if (index != null && index.Value >= 0 && index.Value < Items.Count && index.Value != ownIndex)
            {
                return Items[index.Value];
            }
            if (entry.PartInPercent_NumeratorName != null)
            {
                return Items.Where((item, i) => i != ownIndex && item.Name == entry.PartInPercent_NumeratorName).FirstOrDefault();
            }
            return null;
        }

        #endregion private_methods
    }
}
