/*
 * Code-behind that keeps a bound SelectedItems list in step with the IsChecked flags of the
 * CheckboxListItem entries in ItemsSource. When ItemsSource is replaced or raises
 * CollectionChanged, WatchItems re-subscribes to each item's PropertyChanged and then resyncs.
 * After that, every IsChecked change and every newly assigned SelectedItems list also triggers a
 * resync. Syncing runs in one direction only: checks are written into the list, and changes made
 * to the list by other code are never turned back into checks.
 */
using Quararel.Xamarin.Models;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// A captioned list of check boxes, one per CheckboxListItem of ItemsSource. SelectedItems, when
    /// bound, is kept holding exactly the checked items.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckboxList : PrimaryControlBase
    {
        /// <summary>
        /// Holds the items currently subscribed to, so their handlers can be detached when the
        /// source changes.
        /// </summary>
        readonly List<CheckboxListItem> _Items = new List<CheckboxListItem>();

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CheckboxList), null,
                propertyChanged: ItemsSourcePropertyChanged);

        static void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (CheckboxList)bindable;
            // The subscription moves from the old collection to the new one, so a replaced
            // collection no longer triggers resyncs.
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= list.ItemsSource_CollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += list.ItemsSource_CollectionChanged;
            list.WatchItems();
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(nameof(SelectedItems), typeof(IList), typeof(CheckboxList), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CheckboxList)bindable).UpdateSelectedItems());

        public IList SelectedItems { get => (IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

        public CheckboxList()
        {
            InitializeComponent();
        }

        void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => WatchItems();

        void WatchItems()
        {
            // Handlers are detached before the list is rebuilt, so an item that is still present
            // is not subscribed twice.
            _Items.ForEach(x => x.PropertyChanged -= Item_PropertyChanged);
            _Items.Clear();
            // Entries that are not CheckboxListItem are ignored, and a null source leaves the list
            // empty.
            _Items.AddRange(ItemsSource?.OfType<CheckboxListItem>() ?? Enumerable.Empty<CheckboxListItem>());
            _Items.ForEach(x => x.PropertyChanged += Item_PropertyChanged);
            UpdateSelectedItems();
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CheckboxListItem.IsChecked))
                UpdateSelectedItems();
        }

        /// <summary>
        /// First removes entries that are not checked, then appends checked items that are missing.
        /// For example, checked {A, C} and SelectedItems {A, B} become {A, C}. Entries of other
        /// types are removed as well, since they never appear among the checked items.
        /// </summary>
        void UpdateSelectedItems()
        {
            var selected = SelectedItems;
            // With no list bound there is nothing to sync, and setting SelectedItems later
            // triggers this method again.
            if (selected == null) return;
            var checkedItems = _Items.Where(x => x.IsChecked).ToList();
            // ToList takes a snapshot first, because removing items while enumerating the same
            // list would fail.
            foreach (var item in selected.Cast<object>().Except(checkedItems).ToList())
                selected.Remove(item);
            foreach (var item in checkedItems.Where(x => !selected.Contains(x)))
                selected.Add(item);
        }
    }
}
