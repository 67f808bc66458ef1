/*
 * Builds a resource dictionary in code that holds colors, a font name, control styles, a converter
 * and two header views, each under a string key. InitializeComponent adds the entries in order,
 * and later entries read earlier ones through the indexer. So the shared colors, the font and the
 * header styles must be added before any entry that reads them. CreateStyle, Set and Idiom
 * assemble each style, and PlatformValue picks the header sizes per platform.
 */
using System;
using Quararel.Xamarin.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining
{
    public partial class DevicesStyleSmall : ResourceDictionary
    {
        /// <summary>
        /// Sizes given through Idiom carry separate phone and tablet values, such as 50 and 80 for
        /// button height.
        /// </summary>
        private void InitializeComponent()
        {
            Add("Primary", Color.FromHex("#0A9C4A"));
            Add("EntryDefaultColor", Color.Black);
            // A family name, as the FontFamily setters and RegistrationPage's style take it.
            Add("PrimaryFont", "Arial");

            Add("HeaderStackLayout", CreateStyle(typeof(StackLayout),
                Set(VisualElement.BackgroundColorProperty, Color.FromHex("#4A4A4A"))));

            Add("HeaderLabel", CreateStyle(typeof(Label),
                Set(Label.FontSizeProperty, 18d),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center),
                Set(Label.TextColorProperty, Color.White),
                Set(Label.FontAttributesProperty, FontAttributes.Bold)));

            Add("HeaderImage", CreateStyle(typeof(Image),
                Set(VisualElement.HeightRequestProperty, Idiom(18d, 30d)),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center),
                Set(View.VerticalOptionsProperty, LayoutOptions.Center)));

            Add("Btn_Green_Submit", CreateStyle(typeof(Button),
                Set(VisualElement.HeightRequestProperty, Idiom(50d, 80d)),
                Set(VisualElement.WidthRequestProperty, Idiom(240d, 420d)),
                Set(Button.CornerRadiusProperty, Idiom(20, 40)),
                Set(Button.FontSizeProperty, Idiom(16d, 24d)),
                Set(View.MarginProperty, new Thickness(10, 10, 10, 0)),
                Set(Button.FontAttributesProperty, FontAttributes.Bold),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center),
                Set(Button.TextColorProperty, Color.White),
                Set(VisualElement.BackgroundColorProperty, this["Primary"])));

            Add("Btn_Red_Submit", CreateStyle(typeof(Button),
                Set(VisualElement.HeightRequestProperty, Idiom(50d, 80d)),
                Set(VisualElement.WidthRequestProperty, Idiom(240d, 420d)),
                Set(Button.CornerRadiusProperty, Idiom(20, 40)),
                Set(Button.FontSizeProperty, Idiom(16d, 24d)),
                Set(View.MarginProperty, new Thickness(10, 10, 10, 0)),
                Set(Button.FontAttributesProperty, FontAttributes.Bold),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center),
                Set(Button.TextColorProperty, Color.White),
                Set(VisualElement.BackgroundColorProperty, Color.Red)));

            Add("Btn_Green_Small_Submit", CreateStyle(typeof(Button),
                Set(VisualElement.HeightRequestProperty, Idiom(50d, 80d)),
                Set(VisualElement.WidthRequestProperty, Idiom(120d, 240d)),
                Set(Button.CornerRadiusProperty, Idiom(20, 40)),
                Set(Button.FontSizeProperty, Idiom(16d, 24d)),
                Set(Button.BorderColorProperty, Color.Black),
                Set(Button.BorderWidthProperty, 2d),
                Set(View.MarginProperty, new Thickness(10, 10, 10, 0)),
                Set(Button.FontAttributesProperty, FontAttributes.Bold),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center),
                Set(Button.TextColorProperty, Color.White),
                Set(VisualElement.BackgroundColorProperty, this["Primary"])));

            Add("Btn_White_Submit", CreateStyle(typeof(Button),
                Set(VisualElement.HeightRequestProperty, Idiom(50d, 80d)),
                Set(VisualElement.WidthRequestProperty, Idiom(240d, 420d)),
                Set(Button.CornerRadiusProperty, Idiom(20, 40)),
                Set(Button.FontSizeProperty, Idiom(16d, 24d)),
                Set(Button.BorderColorProperty, Color.Black),
                Set(Button.BorderWidthProperty, 2d),
                Set(View.MarginProperty, new Thickness(10, 10, 10, 0)),
                Set(Button.FontAttributesProperty, FontAttributes.Bold),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center),
                Set(Button.TextColorProperty, Color.Black),
                Set(VisualElement.BackgroundColorProperty, Color.White)));

            Add("Btn_Yellow_Submit", CreateStyle(typeof(Button),
                Set(VisualElement.HeightRequestProperty, Idiom(50d, 80d)),
                Set(VisualElement.WidthRequestProperty, Idiom(240d, 420d)),
                Set(Button.CornerRadiusProperty, Idiom(20, 40)),
                Set(Button.FontSizeProperty, Idiom(16d, 24d)),
                Set(Button.BorderColorProperty, Color.Black),
                Set(Button.BorderWidthProperty, 2d),
                Set(View.MarginProperty, new Thickness(10, 10, 10, 0)),
                Set(Button.FontAttributesProperty, FontAttributes.Bold),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center),
                Set(Button.TextColorProperty, Color.Black),
                Set(VisualElement.BackgroundColorProperty, Color.Yellow)));

            Add("Btn_White_Small_Submit", CreateStyle(typeof(Button),
                Set(VisualElement.HeightRequestProperty, Idiom(50d, 80d)),
                Set(VisualElement.WidthRequestProperty, Idiom(120d, 240d)),
                Set(Button.CornerRadiusProperty, Idiom(20, 40)),
                Set(Button.FontSizeProperty, Idiom(16d, 24d)),
                Set(Button.BorderColorProperty, Color.Black),
                Set(Button.BorderWidthProperty, 2d),
                Set(View.MarginProperty, new Thickness(10, 10, 10, 0)),
                Set(Button.FontAttributesProperty, FontAttributes.Bold),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center),
                Set(Button.TextColorProperty, Color.Black),
                Set(VisualElement.BackgroundColorProperty, Color.White)));

            Add("Standard_Entry", CreateStyle(typeof(Entry),
                Set(VisualElement.HeightRequestProperty, Idiom(50d, 80d)),
                Set(VisualElement.WidthRequestProperty, Idiom(310d, 420d)),
                Set(Entry.FontSizeProperty, Idiom(18d, 25d)),
                Set(Entry.FontAttributesProperty, FontAttributes.None),
                Set(Entry.FontFamilyProperty, this["PrimaryFont"]),
                Set(Entry.TextColorProperty, this["EntryDefaultColor"]),
                Set(InputView.KeyboardProperty, Keyboard.Text),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center)));

            Add("Search_Entry", CreateStyle(typeof(Entry),
                Set(VisualElement.HeightRequestProperty, Idiom(50d, 80d)),
                Set(VisualElement.WidthRequestProperty, Idiom(280d, 390d)),
                Set(Entry.FontSizeProperty, Idiom(18d, 25d)),
                Set(Entry.FontAttributesProperty, FontAttributes.None),
                Set(Entry.FontFamilyProperty, this["PrimaryFont"]),
                Set(Entry.TextColorProperty, this["EntryDefaultColor"]),
                Set(InputView.KeyboardProperty, Keyboard.Text),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center)));

            Add("Standard_Label", CreateStyle(typeof(Label),
                Set(VisualElement.WidthRequestProperty, Idiom(310d, 420d)),
                Set(Label.FontSizeProperty, Idiom(18d, 25d)),
                Set(Label.TextColorProperty, Color.Black),
                Set(Label.FontAttributesProperty, FontAttributes.Bold),
                Set(Label.FontFamilyProperty, this["PrimaryFont"]),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center),
                Set(Label.HorizontalTextAlignmentProperty, TextAlignment.Start)));

            Add("Label_Link", CreateStyle(typeof(Label),
                Set(Label.FontSizeProperty, Idiom(18d, 25d))));

            Add("ListViewHeaderGridStyle", CreateStyle(typeof(Grid),
                Set(VisualElement.BackgroundColorProperty, Color.FromHex("#C5C1C6")),
                Set(Grid.RowSpacingProperty, 0d)));

            Add("ListViewHeaderLabelStyle", CreateStyle(typeof(Label),
                Set(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                Set(Label.TextColorProperty, Color.Black),
                Set(Label.FontAttributesProperty, FontAttributes.Bold),
                Set(View.VerticalOptionsProperty, LayoutOptions.Center),
                Set(View.MarginProperty, new Thickness(0))));

            Add("ListViewRowLabelStyle", CreateStyle(typeof(Label),
                Set(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                Set(Label.TextColorProperty, Color.Black),
                Set(View.VerticalOptionsProperty, LayoutOptions.Center),
                Set(View.MarginProperty, new Thickness(0))));

            Add("ListViewRowFrameStyle", CreateStyle(typeof(Frame),
                Set(Frame.BorderColorProperty, Color.Black),
                Set(Layout.PaddingProperty, new Thickness(0)),
                Set(VisualElement.WidthRequestProperty, 30d),
                Set(VisualElement.HeightRequestProperty, 30d),
                Set(View.VerticalOptionsProperty, LayoutOptions.Center)));

            Add("LargeInfoLabelStyle", CreateStyle(typeof(Label),
                Set(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Large, typeof(Label))),
                Set(Label.TextColorProperty, Color.Black),
                Set(Label.FontAttributesProperty, FontAttributes.Bold)));

            Add("MediumInfoLabelStyle", CreateStyle(typeof(Label),
                Set(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                Set(Label.TextColorProperty, Color.Black)));

            Add("GreenActivityIndicatorStyle", CreateStyle(typeof(ActivityIndicator),
                Set(View.HorizontalOptionsProperty, LayoutOptions.Center),
                Set(View.VerticalOptionsProperty, LayoutOptions.Center),
                Set(ActivityIndicator.ColorProperty, this["Primary"])));

            Add("HeaderTitleViewGrid", CreateHeaderTitleView("safety_reports_logo.png"));
            Add("HeaderTitleViewGridOffline", CreateHeaderTitleView("safety_reports_logo_red.png"));

            Add("hexToColor", new HexStringToColorConverter());

            Add("QuestionStatusFrameStyle", CreateStyle(typeof(Frame),
                Set(VisualElement.HeightRequestProperty, 30d),
                Set(VisualElement.WidthRequestProperty, 30d),
                Set(Frame.CornerRadiusProperty, 15f),
                Set(Layout.PaddingProperty, new Thickness(0)),
                Set(Frame.BorderColorProperty, Color.Black),
                Set(View.HorizontalOptionsProperty, LayoutOptions.End),
                Set(View.VerticalOptionsProperty, LayoutOptions.Center),
                Set(View.MarginProperty, new Thickness(0, 3, 3, 0))));

            Add("ControlHeaderLabelStyle", CreateStyle(typeof(Label),
                Set(Label.FontSizeProperty, Idiom(18d, 25d)),
                Set(Label.TextColorProperty, this["EntryDefaultColor"]),
                Set(Label.FontAttributesProperty, FontAttributes.Bold),
                Set(Label.FontFamilyProperty, this["PrimaryFont"]),
                Set(VisualElement.BackgroundColorProperty, Color.Transparent)));
        }

        /// <summary>
        /// Each call builds a separate view tree, so the online and offline headers share no
        /// elements. It reads "HeaderStackLayout", "HeaderLabel" and "HeaderImage", so call it only
        /// after those styles are added.
        /// </summary>
        private ContentView CreateHeaderTitleView(string logoSource)
        {
            var grid = new Grid { Padding = new Thickness(0, 0, 0, 0) };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Column 0 is zero-width; the title sits in the star-sized column 1.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The right column is 120 wide on iOS and 65 on Android; on other platforms
            // PlatformValue returns default(GridLength).
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = PlatformValue(new GridLength(120), new GridLength(65)) });

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = PlatformValue(new Thickness(0, 0, 0, 10), new Thickness(0, 0, 0, 0)),
                Style = (Style)this["HeaderStackLayout"]
            };
            Grid.SetRow(stack, 0);
            Grid.SetColumn(stack, 1);

            // TextColor and FontAttributes are set directly here, and those direct values take
            // precedence over the same setters in HeaderLabel.
            stack.Children.Add(new Label
            {
                Text = "Training App",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)this["HeaderLabel"]
            });

            stack.Children.Add(new Image
            {
                Source = logoSource,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)this["HeaderImage"]
            });

            grid.Children.Add(stack);

            return new ContentView { Content = grid };
        }

        /// <summary>
        /// Setters go into the style in argument order.
        /// </summary>
        private static Style CreateStyle(Type targetType, params Setter[] setters)
        {
            var style = new Style(targetType);
            foreach (var setter in setters)
            {
                style.Setters.Add(setter);
            }
            return style;
        }

        private static Setter Set(BindableProperty property, object value)
        {
            return new Setter { Property = property, Value = value };
        }

        /// <summary>
        /// Only the Phone and Tablet values are filled in.
        /// </summary>
        private static OnIdiom<T> Idiom<T>(T phone, T tablet)
        {
            return new OnIdiom<T> { Phone = phone, Tablet = tablet };
        }

        /// <summary>
        /// On any platform other than iOS or Android this returns default(T), such as a zero
        /// Thickness for the header padding.
        /// </summary>
        private static T PlatformValue<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    return default(T);
            }
        }
    }
}
