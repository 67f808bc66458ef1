/*
 * Binds a ListView to an ObservableCollection that OnAppearing refills from the provider, so every
 * return to the page fetches the list again. A failed fetch shows an alert and keeps the earlier
 * rows. The tap handler either hands the item back through SelectedItem and a pop, or pushes a
 * PdfWebView page for its Url.
 */
using Quararel.Xamarin.Controls;
using Quararel.Xamarin.Models;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Quararel.Xamarin.Pages
{
    /// <summary>
    /// Lists the safety documents of SafetyDocProvider, loaded each time the page appears. A tapped
    /// document opens in a viewer page; as a picker (UseAsPicker) the page instead keeps it as
    /// SelectedItem and closes.
    /// </summary>
    public class SafetyDocsPage : ContentPage
    {
        /// <summary>
        /// Cleared and refilled in place, so the ListView bound to it in the constructor updates
        /// without a new ItemsSource.
        /// </summary>
        readonly ObservableCollection<SafetyDocItem> _Docs = new ObservableCollection<SafetyDocItem>();

        public ISafetyDocItemProvider SafetyDocProvider { get; set; }

        public bool UseAsPicker { get; set; }

        public SafetyDocItem SelectedItem { get; private set; }

        /// <summary>
        /// Kept on the page as Shell's attached title view; a title view of any other type reads
        /// back as null.
        /// </summary>
        public ContentView ShellTitleView
        {
            get => Shell.GetTitleView(this) as ContentView;
            set => Shell.SetTitleView(this, value);
        }

        public SafetyDocsPage()
        {
            Title = "Safety Docs";
            var list = new ListView { ItemsSource = _Docs, ItemTemplate = new DataTemplate(typeof(TextCell)) };
            // Each cell's text binds to the item's Name; the colour is set once on the template,
            // so every row shows black text.
            list.ItemTemplate.SetBinding(TextCell.TextProperty, nameof(SafetyDocItem.Name));
            list.ItemTemplate.SetValue(TextCell.TextColorProperty, Color.Black);
            list.ItemTapped += List_ItemTapped;
            Content = new StackLayout
            {
                Children =
                {
                    new Label { Text = "Safety Docs", TextColor = Color.Black, BackgroundColor = Color.LightGray, FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), HorizontalTextAlignment = TextAlignment.Center },
                    list
                }
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // With no provider nothing is fetched and the list stays as it was.
            if (SafetyDocProvider == null) return;
            try
            {
                var docs = await SafetyDocProvider.GetAll();
                // Cleared only after GetAll succeeds, so a failed fetch leaves the previous list
                // showing.
                _Docs.Clear();
                docs.ForEach(_Docs.Add);
            }
            catch (Exception)
            {
                // Catches every exception, including the HttpRequestException a failed status
                // raises in WebServiceItemProvider.
                await DisplayAlert(string.Empty, "The safety documents could not be loaded. Please try again later.", "OK");
            }
        }

        async void List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var doc = (SafetyDocItem)e.Item;
            if (UseAsPicker)
            {
                // Set before the pop, so the value is already in place when the previous page
                // shows again.
                SelectedItem = doc;
                await Navigation.PopAsync();
                return;
            }
            await Navigation.PushAsync(new ContentPage { Title = doc.Name, Content = new PdfWebView { Uri = doc.Url } });
        }
    }
}
