/*
 * Declares the bindable properties of the DropDownList partial class and builds the data template
 * for its list rows. Most properties only store a value with a default. A few have change
 * callbacks that set other properties: the phone and tablet font sizes feed ItemFontSize depending
 * on Device.Idiom, and RowHeight and VisibleItemCount each recompute CalculatedListHeight using
 * the other's current value. CreateItemTemplate binds each row label's font size, max lines and
 * line break mode to this control, so later changes to those properties reach rows that already
 * exist.
 */
using Quararel.Xamarin.Helpers;
using Quararel.Xamarin.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    public partial class DropDownList : PrimaryControlBase
    {
        #region Bindable Properties

        /// <summary>
        /// TwoWay, so a value the control sets on itself flows back to a bound source, as well as
        /// the other way round.
        /// </summary>
        public static readonly BindableProperty IsListVisibleProperty = 
            BindableProperty.Create(nameof(IsListVisible), typeof(bool), typeof(DropDownList), 
                default(bool), 
                BindingMode.TwoWay);

        /// <summary>
        /// BindableProperty.Create keeps this one List instance as the default, so every
        /// DropDownList that never sets ItemsSource reads that same object.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = 
            BindableProperty.Create(nameof(ItemsSource), typeof(System.Collections.IEnumerable), typeof(DropDownList), 
                new List<DropDownListItem>(), 
                BindingMode.TwoWay);

        #region SelectedItemProperty

        /// <summary>
        /// Typed object so it can hold any element of ItemsSource. Its callback only writes the old
        /// and new values to the console.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(DropDownList), null, 
                BindingMode.TwoWay,
                propertyChanged: SelectedItemPropertyChanged);

        private static void SelectedItemPropertyChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            Console.WriteLine($"SelectedItem {oldValue} -> {newValue}");
        }
        #endregion SelectedItemProperty

        #region ListHasUnevenRowsProperty

        public static readonly BindableProperty ListHasUnevenRowsProperty =
            BindableProperty.Create(nameof(ListHasUnevenRows), typeof(bool), typeof(DropDownList), default(bool),
                BindingMode.OneWay);

        public bool ListHasUnevenRows
        {
            get { return (bool)GetValue(ListHasUnevenRowsProperty); }
            set { SetValue(ListHasUnevenRowsProperty, value); }
        }
        #endregion ListHasUnevenRowsProperty

        #region ItemFontSizePhoneProperty

        /// <summary>
        /// Default 18 for phones. ItemFontSize's default creator reads this value while neither
        /// property has been set.
        /// </summary>
        public static readonly BindableProperty ItemFontSizePhoneProperty =
            BindableProperty.Create(nameof(ItemFontSizePhone), typeof(double), typeof(DropDownList), 18.0,
                BindingMode.OneWay,
                propertyChanged: ItemFontSizePhonePropertyChanged);

        /// <summary>
        /// The callback runs only when the value actually changes; while ItemFontSizePhone is left
        /// unset, ItemFontSize's default reads it on phones.
        /// </summary>
        private static void ItemFontSizePhonePropertyChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            // On idioms other than phone, such as desktop, the value is stored but ItemFontSize is
            // left as it is.
            if (Device.Idiom == TargetIdiom.Phone)
                (bindableObject as DropDownList).ItemFontSize = (double)newValue;
        }
        #endregion ItemFontSizePhoneProperty

        #region ItemFontSizeTabletProperty

        public static readonly BindableProperty ItemFontSizeTabletProperty =
            BindableProperty.Create(nameof(ItemFontSizeTablet), typeof(double), typeof(DropDownList), 28.0,
                BindingMode.OneWay,
                propertyChanged: ItemFontSizeTabletPropertyChanged);

        /// <summary>
        /// This only applies on tablets, and like the phone callback it never fires for the default
        /// value, which ItemFontSize's default reads on tablets.
        /// </summary>
        private static void ItemFontSizeTabletPropertyChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            // On any idiom other than tablet, ItemFontSize is left unchanged.
            if (Device.Idiom == TargetIdiom.Tablet)
                (bindableObject as DropDownList).ItemFontSize = (double)newValue;
        }
        #endregion ItemFontSizeTabletProperty

        #region ItemFontSizeProperty

        /// <summary>
        /// defaultValueCreator takes precedence over the 28.0 literal and runs per instance the
        /// first time ItemFontSize is read unset. Phones get ItemFontSizePhone (18 unless set) and
        /// every other idiom, desktop included, gets ItemFontSizeTablet (28 unless set).
        /// </summary>
        public static readonly BindableProperty ItemFontSizeProperty =
            BindableProperty.Create(nameof(ItemFontSize), typeof(double), typeof(DropDownList), 28.0,
                BindingMode.OneWay, defaultValueCreator: b => Device.Idiom == TargetIdiom.Phone ? (b as DropDownList).ItemFontSizePhone : (b as DropDownList).ItemFontSizeTablet);
        #endregion ItemFontSizeProperty

        #region ItemMaxLinesProperty

        /// <summary>
        /// -1 is Label.MaxLines' own default and means no line limit.
        /// </summary>
        public static readonly BindableProperty ItemMaxLinesProperty =
            BindableProperty.Create(nameof(ItemMaxLines), typeof(int), typeof(DropDownList), -1,
                BindingMode.OneWay);
        #endregion ItemMaxLinesProperty

        #region ItemLineBreakModeProperty

        public static readonly BindableProperty ItemLineBreakModeProperty =
            BindableProperty.Create(nameof(ItemLineBreakMode), typeof(LineBreakMode), typeof(DropDownList), LineBreakMode.WordWrap,
                BindingMode.OneWay);
        #endregion ItemLineBreakModeProperty

        #region CanFilterProperty

        public static readonly BindableProperty CanFilterProperty =
            BindableProperty.Create(nameof(CanFilter), typeof(bool), typeof(DropDownList),
                false, BindingMode.TwoWay);
        #endregion CanFilterProperty

        #region FilterTextProperty

        public static readonly BindableProperty FilterTextProperty =
            BindableProperty.Create(nameof(FilterText), typeof(string), typeof(DropDownList),
                String.Empty, BindingMode.TwoWay);
        #endregion FilterTextProperty

        #region FilterCommandProperty

        /// <summary>
        /// Typed Command rather than ICommand, so a bound value must be a Command or a subclass.
        /// </summary>
        public static readonly BindableProperty FilterCommandProperty =
            BindableProperty.Create(nameof(FilterCommand), typeof(Command), typeof(DropDownList), null,
                BindingMode.TwoWay);
        #endregion FilterCommandProperty

        #region RowHeightProperty

        /// <summary>
        /// Only changes fire the callback, so the default 30 alone never recomputes
        /// CalculatedListHeight.
        /// </summary>
        public static readonly BindableProperty RowHeightProperty =
            BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(DropDownList), 30, BindingMode.OneWay,
                propertyChanged: RowHeightPropertyChanged);

        /// <summary>
        /// The list's height follows the new row height times VisibleItemCount.
        /// </summary>
        private static void RowHeightPropertyChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            (bindableObject as DropDownList).CalculatedListHeight = (int)newValue * (int)(bindableObject as DropDownList).VisibleItemCount;
            // The CalcList figure logged here is newValue itself, not the product just stored.
            Console.WriteLine($"RowHeightPropertyChanged...{nameof(newValue)}={newValue}, and CalcList={(int)newValue}");
        }
        #endregion RowHeightProperty

        #region VisibleItemCountProperty

        /// <summary>
        /// While VisibleItemCount keeps its ItemCount.Auto default, no callback has run, so
        /// CalculatedListHeight stays at its own default of 150 until RowHeight or VisibleItemCount
        /// is set.
        /// </summary>
        public static readonly BindableProperty VisibleItemCountProperty =
            BindableProperty.Create(nameof(VisibleItemCount), typeof(ItemCount), typeof(DropDownList), ItemCount.Auto, BindingMode.OneWay,
                propertyChanged: VisibleItemCountPropertyChanged);

        /// <summary>
        /// Like RowHeight's callback, this sets CalculatedListHeight to RowHeight times the enum's
        /// numeric value, taken as the row count: a member worth 5 with RowHeight 30 gives 150.
        /// </summary>
        private static void VisibleItemCountPropertyChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            (bindableObject as DropDownList).CalculatedListHeight = (int)(ItemCount)newValue * (bindableObject as DropDownList).RowHeight;
            // The logged name has its underscores removed, and the logged height is recomputed the
            // same way as the stored one.
            Console.WriteLine($"VisibleItemCountPropertyChanged...{nameof(newValue)}={((ItemCount)newValue).ToString().Replace("_", String.Empty)}"
                + $", and CalcList={(int)(ItemCount)newValue * (bindableObject as DropDownList).RowHeight}");
        }
        #endregion VisibleItemCountProperty

        #region CalculatedListHeightProperty

        /// <summary>
        /// Its default of 150 is not derived from RowHeight or VisibleItemCount. It only tracks
        /// them once one of their callbacks has run.
        /// </summary>
        public static readonly BindableProperty CalculatedListHeightProperty =
            BindableProperty.Create(nameof(CalculatedListHeight), typeof(int), typeof(DropDownList),
                150, BindingMode.OneWay);
        #endregion CalculatedListHeightProperty

        #region DisabledMessageProperty

        public static readonly BindableProperty DisabledMessageProperty =
            BindableProperty.Create(nameof(DisabledMessage), typeof(string), typeof(DropDownList),
                null, BindingMode.OneWay);
        #endregion DisabledMessageProperty

        #region ShowDisabledMessageProperty

        public static readonly BindableProperty ShowDisabledMessageProperty =
            BindableProperty.Create(nameof(ShowDisabledMessage), typeof(bool), typeof(DropDownList),
                null, BindingMode.OneWay);
        #endregion ShowDisabledMessageProperty

        #endregion Bindable Properties

        #region Item Template

        /// <summary>
        /// The factory lambda runs once for each cell the list creates. Text and Color bind to the
        /// row's binding context, which is the item, while the font, line and wrap settings use
        /// source: this so they come from the control.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemLabel = new Label();
                itemLabel.SetBinding(Label.TextProperty, "Text");
                itemLabel.SetBinding(VisualElement.BackgroundColorProperty, "Color");
                // The style is looked up by key and follows later changes to that resource. The
                // explicit bindings on this label take precedence over any setters in the style
                // for the same properties.
                itemLabel.SetDynamicResource(VisualElement.StyleProperty, "DropDownListViewItemLabelStyle");
                itemLabel.SetBinding(Label.FontSizeProperty, new Binding(nameof(ItemFontSize), source: this));
                itemLabel.SetBinding(Label.MaxLinesProperty, new Binding(nameof(ItemMaxLines), source: this));
                itemLabel.SetBinding(Label.LineBreakModeProperty, new Binding(nameof(ItemLineBreakMode), source: this));

                var itemCell = new ExtendedViewCell();
                // Every cell gets the same fixed selected background, given as a hex string and
                // not exposed as a property.
                itemCell.SetValue(ExtendedViewCell.SelectedBackgroundColorProperty, Color.FromHex("#F17A00"));
                itemCell.View = itemLabel;
                return itemCell;
            });
        }

        #endregion Item Template
    }
}
