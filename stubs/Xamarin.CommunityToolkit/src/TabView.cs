// Stands in for Xamarin.CommunityToolkit's tab view (Xamarin.CommunityToolkit.UI.Views): a strip of tab headers
// and the selected tab's content.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum TabStripPlacement
    {
        Top,
        Bottom
    }

    [ContentProperty(nameof(TabItems))]
    public class TabView : ContentView
    {
        public static readonly BindableProperty TabStripPlacementProperty =
            BindableProperty.Create(nameof(TabStripPlacement), typeof(TabStripPlacement), typeof(TabView), TabStripPlacement.Top, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty TabStripHeightProperty =
            BindableProperty.Create(nameof(TabStripHeight), typeof(double), typeof(TabView), 48d, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty TabIndicatorColorProperty =
            BindableProperty.Create(nameof(TabIndicatorColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty TabContentBackgroundColorProperty =
            BindableProperty.Create(nameof(TabContentBackgroundColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty IsSwipeEnabledProperty =
            BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(TabView), true);

        private readonly StackLayout _Strip = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        /// <summary>
        /// Each tab's ContentHost sits in this one grid, and switching tabs only toggles its
        /// visibility; the toolkit's TabView shows tab contents in a CarouselView.
        /// </summary>
        private readonly Grid _ContentArea = new Grid();
        private readonly Grid _Layout = new Grid { RowSpacing = 0 };

        public TabView()
        {
            _Layout.Children.Add(_Strip);
            _Layout.Children.Add(_ContentArea);
            Content = _Layout;
            TabItems.CollectionChanged += TabItems_CollectionChanged;
            UpdateLayout();
        }

        public ObservableCollection<TabViewItem> TabItems { get; } = new ObservableCollection<TabViewItem>();

        public TabStripPlacement TabStripPlacement
        {
            get => (TabStripPlacement)GetValue(TabStripPlacementProperty);
            set => SetValue(TabStripPlacementProperty, value);
        }

        public double TabStripHeight
        {
            get => (double)GetValue(TabStripHeightProperty);
            set => SetValue(TabStripHeightProperty, value);
        }

        public Color TabIndicatorColor
        {
            get => (Color)GetValue(TabIndicatorColorProperty);
            set => SetValue(TabIndicatorColorProperty, value);
        }

        public Color TabContentBackgroundColor
        {
            get => (Color)GetValue(TabContentBackgroundColorProperty);
            set => SetValue(TabContentBackgroundColorProperty, value);
        }

        /// <summary>Swiping between tabs; there is nothing to swipe with here, so the value is only kept.</summary>
        public bool IsSwipeEnabled
        {
            get => (bool)GetValue(IsSwipeEnabledProperty);
            set => SetValue(IsSwipeEnabledProperty, value);
        }

        /// <summary>
        /// Selection lives only in each item's IsSelected here; the toolkit's TabView also has a
        /// SelectedIndex property and a SelectionChanged event, which this stub lacks.
        /// </summary>
        internal void UnselectOthers(TabViewItem selected)
        {
            foreach (TabViewItem item in TabItems.Where(i => i != selected))
            {
                item.IsSelected = false;
            }
        }

        private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue) => ((TabView)bindable).UpdateLayout();

        private void UpdateLayout()
        {
            bool top = TabStripPlacement == TabStripPlacement.Top;
            _Layout.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = top ? new GridLength(TabStripHeight) : GridLength.Star },
                new RowDefinition { Height = top ? GridLength.Star : new GridLength(TabStripHeight) }
            };
            Grid.SetRow(_Strip, top ? 0 : 1);
            Grid.SetRow(_ContentArea, top ? 1 : 0);
            _ContentArea.BackgroundColor = TabContentBackgroundColor;
            foreach (TabViewItem item in TabItems)
            {
                item.IndicatorColor = TabIndicatorColor;
            }
        }

        private void TabItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (TabViewItem item in e.OldItems?.Cast<TabViewItem>() ?? Enumerable.Empty<TabViewItem>())
            {
                item.TabView = null;
                _Strip.Children.Remove(item);
                _ContentArea.Children.Remove(item.ContentHost);
            }
            foreach (TabViewItem item in e.NewItems?.Cast<TabViewItem>() ?? Enumerable.Empty<TabViewItem>())
            {
                item.TabView = this;
                item.IndicatorColor = TabIndicatorColor;
                _Strip.Children.Add(item);
                _ContentArea.Children.Add(item.ContentHost);
            }
            // As in the toolkit, the first tab is selected until another one is.
            if (TabItems.Count > 0 && !TabItems.Any(i => i.IsSelected))
            {
                TabItems[0].IsSelected = true;
            }
        }
    }

    /// <summary>One tab: its header (icon, text, indicator) sits in the strip, its content shows while it is selected.</summary>
    [ContentProperty(nameof(Content))]
    public class TabViewItem : TemplatedView
    {
        /// <summary>
        /// The header here has only icon, text and indicator; the toolkit's TabViewItem also offers
        /// badges through BadgeText and related properties, which this stub lacks.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewItem), null);

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(TabViewItem), null);

        public static readonly BindableProperty IconSelectedProperty =
            BindableProperty.Create(nameof(IconSelected), typeof(ImageSource), typeof(TabViewItem), null);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TabViewItem), -1d);

        public static readonly BindableProperty FontSizeSelectedProperty =
            BindableProperty.Create(nameof(FontSizeSelected), typeof(double), typeof(TabViewItem), -1d);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TabViewItem), Color.Default);

        public static readonly BindableProperty TextColorSelectedProperty =
            BindableProperty.Create(nameof(TextColorSelected), typeof(Color), typeof(TabViewItem), Color.Default);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem), null);

        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewItem), false, BindingMode.TwoWay);

        private readonly Image _Icon = new Image { HeightRequest = 24, IsVisible = false };
        private readonly Label _Label = new Label { HorizontalTextAlignment = TextAlignment.Center };
        /// <summary>
        /// The indicator is a fixed 2-unit bar under the header here; the toolkit's TabView sizes
        /// and places it through TabIndicatorHeight, TabIndicatorWidth and TabIndicatorPlacement,
        /// which this stub lacks.
        /// </summary>
        private readonly BoxView _Indicator = new BoxView { HeightRequest = 2, IsVisible = false, VerticalOptions = LayoutOptions.EndAndExpand };
        private Color _IndicatorColor = Color.Default;

        public TabViewItem()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            ControlTemplate = new ControlTemplate(() => new StackLayout { Spacing = 2, Children = { _Icon, _Label, _Indicator } });
            // A tap only sets IsSelected here; the toolkit's TabViewItem also raises its TabTapped
            // event, which this stub lacks.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsSelected = true) });
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public ImageSource IconSelected
        {
            get => (ImageSource)GetValue(IconSelectedProperty);
            set => SetValue(IconSelectedProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public double FontSizeSelected
        {
            get => (double)GetValue(FontSizeSelectedProperty);
            set => SetValue(FontSizeSelectedProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color TextColorSelected
        {
            get => (Color)GetValue(TextColorSelectedProperty);
            set => SetValue(TextColorSelectedProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>Holds the content in the tab view's content area, visible while this tab is selected.</summary>
        internal ContentView ContentHost { get; } = new ContentView { IsVisible = false };

        internal TabView TabView { get; set; }

        internal Color IndicatorColor
        {
            get => _IndicatorColor;
            set
            {
                _IndicatorColor = value;
                UpdateHeader();
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ContentProperty.PropertyName)
            {
                ContentHost.Content = Content;
            }
            else if (propertyName == IsSelectedProperty.PropertyName)
            {
                ContentHost.IsVisible = IsSelected;
                if (IsSelected)
                {
                    TabView?.UnselectOthers(this);
                }
            }
            UpdateHeader();
        }

        private void UpdateHeader()
        {
            _Icon.Source = IsSelected && IconSelected != null ? IconSelected : Icon;
            _Icon.IsVisible = _Icon.Source != null;
            _Label.Text = Text;
            _Label.FontSize = IsSelected ? FontSizeSelected : FontSize;
            _Label.TextColor = IsSelected && TextColorSelected != Color.Default ? TextColorSelected : TextColor;
            _Indicator.Color = _IndicatorColor;
            _Indicator.IsVisible = IsSelected;
        }
    }
}
