using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// Rows behind a CustomDataGrid. The rows share the grid's query, their statuses join the
    /// grid's, and the grid keeps an empty row at its end: whenever the last row's data changes
    /// a new empty row is appended, whatever the state of _inited.
    /// </summary>
    internal abstract class BaseGrid<T> : BaseModel
        where T : BaseGridItem
    {
        #region private_fields

        private IQuery _query;
        private bool _dontRecalculate;
        private readonly List<T> _attachedItems = new List<T>();

        #endregion private_fields

        #region constructors

        /// <summary>
        /// Items starts empty. _inited stays false; each subclass sets it last.
        /// </summary>
        protected BaseGrid(IMainWizardEngine mainWizardEngine)
            : base(mainWizardEngine)
        {
            Items = new ObservableCollection<T>();
            Items.CollectionChanged += Items_CollectionChanged;
        }

        #endregion constructors

        #region public_properties

        public ObservableCollection<T> Items { get; }

        /// <summary>
        /// Handed to every row, present and future.
        /// </summary>
        public virtual IQuery Query
        {
            get { return _query; }
            set
            {
                _query = value;
                foreach (var item in Items)
                {
                    item.Query = value;
                }
            }
        }

        /// <summary>
        /// Handed to every row. Clearing it starts nothing by itself.
        /// </summary>
        public bool DontRecalculate
        {
            get { return _dontRecalculate; }
            set
            {
                _dontRecalculate = value;
                foreach (var item in Items)
                {
                    item.DontRecalculate = value;
                }
            }
        }

        #endregion public_properties

        #region public_methods

        public void InsertNew(int index)
        {
            Items.Insert(index, GetNewItem());
        }

        /// <summary>
        /// Selects the raw-data cells counted by one row. An index outside the rows does nothing.
        /// </summary>
        public void SelectCells(int index)
        {
            if (Query == null || !Query.CanCalculate || index < 0 || index >= Items.Count)
            {
                return;
            }
            var cells = Items[index].LocationsOfAllCells;
            if (cells != null)
            {
                _mainWizardEngine.SelectCells(cells);
            }
        }

        /// <summary>
        /// Writes clipboard rows from the given row on: column 0 is the label, column 1 the range.
        /// Without a selected row the paste starts at the trailing empty row. Rows are added as
        /// needed, and the pasted rows are recalculated once at the end.
        /// </summary>
        public virtual void Paste(List<string[]> cells, int startRowIndex, int columnIndex)
        {
            if (startRowIndex < 0)
            {
                startRowIndex = Items.Count - 1;
            }
            var pasted = new List<T>();
            for (int i = 0; i < cells.Count; i++)
            {
                while (Items.Count <= startRowIndex + i)
                {
                    Items.Add(GetNewItem());
                }
                var item = Items[startRowIndex + i];
                for (int c = 0; c < cells[i].Length; c++)
                {
                    PasteCell(item, columnIndex + c, cells[i][c]);
                }
                pasted.Add(item);
            }
            foreach (var item in pasted)
            {
                item.Recalculate();
            }
        }

        public void SkipWarnings()
        {
            foreach (var item in Items)
            {
                item.SkipWarnings();
            }
        }

        #endregion public_methods

        #region protected_methods

        protected abstract T GetNewItem();

        /// <summary>
        /// Writes one pasted cell. Columns other than the label and the range are not pasted.
        /// </summary>
        protected virtual void PasteCell(T item, int columnIndex, string text)
        {
            switch (columnIndex)
            {
                case 0:
                    item.Label.SetValue = text;
                    break;
                case 1:
                    item.Range.SetValue = text;
                    item.Range.TurnOffAutoFillIfNotEmpty();
                    break;
            }
        }

        /// <summary>
        /// Leaves one fresh empty row. Rows are removed one by one from the end, so that every
        /// removal is reported with its row.
        /// </summary>
        protected void RemoveAllItems()
        {
            while (Items.Count > 0)
            {
                Items.RemoveAt(Items.Count - 1);
            }
            Items.Add(GetNewItem());
        }

        /// <summary>
        /// Added rows get the query, the DontRecalculate flag and the status link; removed rows
        /// lose them. A Reset detaches every row that is no longer in Items.
        /// </summary>
        protected virtual void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var item in _attachedItems.Where(i => !Items.Contains(i)).ToArray())
                {
                    Detach(item);
                }
            }
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    Detach(item);
                }
            }
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                {
                    Attach(item);
                }
            }
        }

        #endregion protected_methods

        #region private_methods

        private void Attach(T item)
        {
            if (_attachedItems.Contains(item))
            {
                return;
            }
            _attachedItems.Add(item);
            item.Query = Query;
            item.DontRecalculate = DontRecalculate;
            MainDataStatus.AddSubStatus(item.MainDataStatus);
            item.DataChanged += Item_DataChanged;
        }

        private void Detach(T item)
        {
            if (!_attachedItems.Remove(item))
            {
                return;
            }
            item.DataChanged -= Item_DataChanged;
            MainDataStatus.RemoveSubStatus(item.MainDataStatus);
        }

        private void Item_DataChanged(BaseGridItem item)
        {
            if (Items.Count > 0 && ReferenceEquals(Items[Items.Count - 1], item))
            {
                Items.Add(GetNewItem());
            }
        }

        #endregion private_methods
    }
}
