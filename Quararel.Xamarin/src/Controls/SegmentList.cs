/*
 * A horizontal bar of buttons with no gaps, one button for each item of ItemsSource. Replacing
 * ItemsSource rebuilds the buttons. A tap sets SelectedItem, and every change of SelectedItem
 * calls ShowSelection to recolor the buttons. The button at index i always belongs to _Items[i],
 * because both lists are rebuilt together in the same order.
 */
using Quararel.Xamarin.Models;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// A row of buttons, one per item of ItemsSource (a RadioButtonListItem shows its Label);
    /// tapping one makes it the SelectedItem, which is shown highlighted.
    /// </summary>
    public class SegmentList : StackLayout
    {
        /// <summary>
        /// Keeps the items in button order, so ShowSelection can pair each item with its button by
        /// index.
        /// </summary>
        readonly List<object> _Items = new List<object>();

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SegmentList), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentList)bindable).CreateButtons());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SegmentList), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentList)bindable).ShowSelection());

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public SegmentList()
        {
            Orientation = StackOrientation.Horizontal;
            Spacing = 0;
        }

        void CreateButtons()
        {
            Children.Clear();
            _Items.Clear();
            // A null source gives no buttons. Items are read once, so changes made to the same
            // collection later are not shown.
            _Items.AddRange(ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>());
            foreach (var item in _Items)
            {
                // A RadioButtonListItem shows its Label, any other item shows its ToString(), and
                // a null item gives an empty button.
                var button = new Button { Text = (item as RadioButtonListItem)?.Label ?? item?.ToString(), HorizontalOptions = LayoutOptions.FillAndExpand, BorderColor = Color.Green, BorderWidth = 1 };
                // Each loop pass has its own item variable, so every handler selects its own item.
                button.Clicked += (sender, e) => SelectedItem = item;
                Children.Add(button);
            }
            // Shows a SelectedItem that was set before the buttons existed.
            ShowSelection();
        }

        void ShowSelection()
        {
            for (int i = 0; i < _Items.Count; i++)
            {
                // The static Equals handles nulls and uses the item's own equality, so an equal
                // object that is a different instance still counts as selected.
                var isSelected = Equals(_Items[i], SelectedItem);
                var button = (Button)Children[i];
                button.BackgroundColor = isSelected ? Color.Green : Color.White;
                button.TextColor = isSelected ? Color.White : Color.Green;
            }
        }
    }
}
