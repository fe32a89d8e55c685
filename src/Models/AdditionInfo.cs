using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Teldetix.Ntable.MainWizard
{
    /// <summary>
    /// The question's filters and notes. There is always at least one item, and an item can be
    /// removed while more than one is left.
    /// </summary>
    internal class AdditionInfo : BaseModel
    {
        #region constructors

        public AdditionInfo(IMainWizardEngine mainWizardEngine)
            : this(mainWizardEngine, null)
        {
        }

        /// <summary>
        /// One item per saved filter, or a single empty item when there is none.
        /// </summary>
        public AdditionInfo(IMainWizardEngine mainWizardEngine, string[] filters)
            : base(mainWizardEngine)
        {
            Items = new ObservableCollection<AdditionInfoItem>();
            Items.CollectionChanged += Items_CollectionChanged;
            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    var item = new AdditionInfoItem(mainWizardEngine);
                    item.Info.SetValue = filter;
                    Items.Add(item);
                }
            }
            if (Items.Count == 0)
            {
                Items.Add(new AdditionInfoItem(mainWizardEngine));
            }
            _inited = true;
        }

        #endregion constructors

        #region public_properties

        public ObservableCollection<AdditionInfoItem> Items { get; }

        #endregion public_properties

        #region event_handlers

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (AdditionInfoItem item in e.NewItems)
                {
                    item.AddItemAfterThisRequest += OnAddItemAfterThisRequest;
                    item.RemoveThisItemRequest += OnRemoveItemRequest;
                    MainDataStatus.AddSubStatus(item.MainDataStatus);
                }
            }
            if (e.OldItems != null)
            {
                foreach (AdditionInfoItem item in e.OldItems)
                {
                    item.AddItemAfterThisRequest -= OnAddItemAfterThisRequest;
                    item.RemoveThisItemRequest -= OnRemoveItemRequest;
                    MainDataStatus.RemoveSubStatus(item.MainDataStatus);
                }
            }
            foreach (var item in Items)
            {
                item.CanBeRemoved = Items.Count > 1;
            }
        }

        private void OnAddItemAfterThisRequest(AdditionInfoItem item)
        {
            var index = Items.IndexOf(item);
            if (index >= 0)
            {
                Items.Insert(index + 1, new AdditionInfoItem(_mainWizardEngine));
            }
        }

        /// <summary>
        /// The item has already dropped its own handlers, so it is removed even when it is the
        /// last one; a fresh empty item then takes its place.
        /// </summary>
        private void OnRemoveItemRequest(AdditionInfoItem item)
        {
            if (!Items.Remove(item))
            {
                return;
            }
            if (Items.Count == 0)
            {
                Items.Add(new AdditionInfoItem(_mainWizardEngine));
            }
        }

        #endregion event_handlers
    }
}
