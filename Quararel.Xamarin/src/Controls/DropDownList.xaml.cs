using Quararel.Xamarin.Extensions;
using Quararel.Xamarin.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DropDownList : PrimaryControlBase
	{
		public bool IsListVisible { get => (bool)GetValue(IsListVisibleProperty); set => SetValue(IsListVisibleProperty, value); }
		public System.Collections.IEnumerable ItemsSource { get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
		public double ItemFontSizePhone { get => (double)GetValue(ItemFontSizePhoneProperty); set => SetValue(ItemFontSizePhoneProperty, value); }
		public double ItemFontSizeTablet { get => (double)GetValue(ItemFontSizeTabletProperty); set => SetValue(ItemFontSizeTabletProperty, value); }
		public double ItemFontSize { get => (double)GetValue(ItemFontSizeProperty); set => SetValue(ItemFontSizeProperty, value); }
		public int ItemMaxLines { get => (int)GetValue(ItemMaxLinesProperty); set => SetValue(ItemMaxLinesProperty, value); }
		public LineBreakMode ItemLineBreakMode { get => (LineBreakMode)GetValue(ItemLineBreakModeProperty); set => SetValue(ItemLineBreakModeProperty, value); }
		public bool CanFilter { get => (bool)GetValue(CanFilterProperty); set => SetValue(CanFilterProperty, value); }
		public string FilterText { get => (string)GetValue(FilterTextProperty); set => SetValue(FilterTextProperty, value); }
		public Command FilterCommand { get => (Command)GetValue(FilterCommandProperty); set => SetValue(FilterCommandProperty, value); }
		public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
		public ItemCount VisibleItemCount { get => (ItemCount)GetValue(VisibleItemCountProperty); set => SetValue(VisibleItemCountProperty, value); }
		/// <summary>
		/// The list's height: RowHeight times the visible item count (see the two callbacks).
		/// </summary>
		public int CalculatedListHeight { get => (int)GetValue(CalculatedListHeightProperty); private set => SetValue(CalculatedListHeightProperty, value); }
		public string DisabledMessage { get => (string)GetValue(DisabledMessageProperty); set => SetValue(DisabledMessageProperty, value); }
		public bool ShowDisabledMessage { get => (bool)GetValue(ShowDisabledMessageProperty); set => SetValue(ShowDisabledMessageProperty, value); }

		/// <summary>
		/// The arrow opens and closes the list.
		/// </summary>
		private void DownImageButton_Clicked(object sender, EventArgs e) => IsListVisible = !IsListVisible;

		/// <summary>
		/// Choosing an item closes the list; SelectedItem itself follows through its two-way binding.
		/// </summary>
		private void ItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e) => IsListVisible = false;

		private sealed partial class ItemTemplateLoader
		{
			/// <summary>
			/// The template's ancestors, nearest first: the scopes FindReference and FindStaticResource search.
			/// </summary>
			internal object[] parentValues;
		}
	}
}
