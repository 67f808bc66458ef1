/*
 * Fills a resource dictionary in code with string-keyed colours, a font family name, element
 * styles, a hex-to-colour converter and two prebuilt header views. Later entries read earlier ones
 * through the dictionary's indexer (this["Primary"], this["PrimaryFont"],
 * this["EntryDefaultColor"], this["HeaderStackLayout"] and others), so those keys must be added
 * before anything that looks them up. The private helpers only assemble Setter lists, phone/tablet
 * value pairs and the header layout that InitializeComponent stores.
 */
using Quararel.Xamarin.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining
{
    public partial class DevicesStyleGeneral : ResourceDictionary
    {
        private void InitializeComponent()
        {
            Add("Primary", Color.FromHex("#0A9C4A"));
            Add("EntryDefaultColor", Color.FromHex("#000000"));
            // A family name, as the FontFamily setters and RegistrationPage's style take it.
            Add("PrimaryFont", "Arial");

            Add("HeaderStackLayout", new Style(typeof(StackLayout))
            {
                Setters =
                {
                    CreateSetter(VisualElement.BackgroundColorProperty, Color.FromHex("#4a4a4a")),
                    CreateSetter(StackLayout.SpacingProperty, 0d)
                }
            });

            Add("HeaderLabel", new Style(typeof(Label))
            {
                Setters =
                {
                    CreateSetter(Label.FontSizeProperty, 20d),
                    CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.Center),
                    CreateSetter(Label.TextColorProperty, Color.White),
                    CreateSetter(Label.FontAttributesProperty, FontAttributes.Bold)
                }
            });

            Add("HeaderImage", new Style(typeof(Image))
            {
                Setters =
                {
                    CreateSetter(VisualElement.HeightRequestProperty, ByIdiom(17d, 25d))
                }
            });

            Add("Btn_Green_Submit", CreateButtonStyle(240d, 420d, false, Color.White, this["Primary"]));
            Add("Btn_Red_Submit", CreateButtonStyle(240d, 420d, false, Color.White, Color.Red));
            Add("Btn_Green_Small_Submit", CreateButtonStyle(120d, 240d, true, Color.White, this["Primary"]));
            Add("Btn_White_Submit", CreateButtonStyle(240d, 420d, true, Color.Black, Color.White));
            Add("Btn_Yellow_Submit", CreateButtonStyle(240d, 420d, true, Color.Black, Color.Yellow));
            Add("Btn_White_Small_Submit", CreateButtonStyle(120d, 240d, true, Color.Black, Color.White));

            Add("Standard_Entry", CreateEntryStyle(240d, 420d));
            Add("Search_Entry", CreateEntryStyle(220d, 400d));

            Add("Standard_Label", new Style(typeof(Label))
            {
                Setters =
                {
                    CreateSetter(VisualElement.WidthRequestProperty, ByIdiom(240d, 420d)),
                    CreateSetter(Label.FontSizeProperty, ByIdiom(18d, 25d)),
                    CreateSetter(Label.TextColorProperty, Color.Black),
                    CreateSetter(Label.FontAttributesProperty, FontAttributes.Bold),
                    CreateSetter(Label.FontFamilyProperty, this["PrimaryFont"]),
                    CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.Center),
                    CreateSetter(Label.HorizontalTextAlignmentProperty, TextAlignment.Start)
                }
            });

            Add("Label_Link", new Style(typeof(Label))
            {
                Setters =
                {
                    CreateSetter(Label.FontSizeProperty, ByIdiom(18d, 25d))
                }
            });

            Add("ListViewHeaderGridStyle", new Style(typeof(Grid))
            {
                Setters =
                {
                    CreateSetter(VisualElement.BackgroundColorProperty, Color.FromHex("#C5C1C6")),
                    CreateSetter(Grid.RowSpacingProperty, 0d)
                }
            });

            Add("ListViewHeaderLabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                    CreateSetter(Label.TextColorProperty, Color.Black),
                    CreateSetter(Label.FontAttributesProperty, FontAttributes.Bold),
                    CreateSetter(View.VerticalOptionsProperty, LayoutOptions.Center),
                    CreateSetter(View.MarginProperty, new Thickness(0))
                }
            });

            Add("ListViewRowLabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                    CreateSetter(Label.TextColorProperty, Color.Black),
                    CreateSetter(View.VerticalOptionsProperty, LayoutOptions.Center),
                    CreateSetter(View.MarginProperty, new Thickness(0))
                }
            });

            Add("ListViewRowFrameStyle", new Style(typeof(Frame))
            {
                Setters =
                {
                    CreateSetter(Frame.BorderColorProperty, Color.Black),
                    CreateSetter(Layout.PaddingProperty, new Thickness(0)),
                    CreateSetter(VisualElement.WidthRequestProperty, 30d),
                    CreateSetter(VisualElement.HeightRequestProperty, 30d),
                    CreateSetter(View.VerticalOptionsProperty, LayoutOptions.Center)
                }
            });

            Add("LargeInfoLabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Large, typeof(Label))),
                    CreateSetter(Label.TextColorProperty, Color.Black),
                    CreateSetter(Label.FontAttributesProperty, FontAttributes.Bold)
                }
            });

            Add("MediumInfoLabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                    CreateSetter(Label.TextColorProperty, Color.Black)
                }
            });

            Add("GreenActivityIndicatorStyle", new Style(typeof(ActivityIndicator))
            {
                Setters =
                {
                    CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.Center),
                    CreateSetter(View.VerticalOptionsProperty, LayoutOptions.Center),
                    CreateSetter(ActivityIndicator.ColorProperty, this["Primary"])
                }
            });

            Add("HeaderTitleViewGrid", CreateHeaderTitleView("safety_reports_logo.png"));
            Add("HeaderTitleViewGridOffline", CreateHeaderTitleView("safety_reports_logo_red.png"));

            Add("hexToColor", new HexStringToColorConverter());

            Add("QuestionStatusFrameStyle", new Style(typeof(Frame))
            {
                Setters =
                {
                    CreateSetter(VisualElement.HeightRequestProperty, 30d),
                    CreateSetter(VisualElement.WidthRequestProperty, 30d),
                    CreateSetter(Frame.CornerRadiusProperty, 15f),
                    CreateSetter(Layout.PaddingProperty, new Thickness(0)),
                    CreateSetter(Frame.BorderColorProperty, Color.Black),
                    CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.End),
                    CreateSetter(View.VerticalOptionsProperty, LayoutOptions.Center),
                    CreateSetter(View.MarginProperty, new Thickness(0, 3, 3, 0))
                }
            });

            Add("ControlHeaderLabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    CreateSetter(Label.FontSizeProperty, ByIdiom(18d, 25d)),
                    CreateSetter(Label.TextColorProperty, this["EntryDefaultColor"]),
                    CreateSetter(Label.FontAttributesProperty, FontAttributes.Bold),
                    CreateSetter(Label.FontFamilyProperty, this["PrimaryFont"]),
                    CreateSetter(VisualElement.BackgroundColorProperty, Color.Transparent)
                }
            });
        }

        /// <summary>
        /// Value is typed as object, so indexer lookups and OnIdiom values are handed to the Setter
        /// as they are.
        /// </summary>
        private static Setter CreateSetter(BindableProperty property, object value)
        {
            return new Setter { Property = property, Value = value };
        }

        /// <summary>
        /// Pairs a phone value with a tablet value: ByIdiom(17d, 25d) gives a 17-unit header image
        /// on a phone and 25 on a tablet.
        /// </summary>
        private static OnIdiom<T> ByIdiom<T>(T phone, T tablet)
        {
            return new OnIdiom<T> { Phone = phone, Tablet = tablet };
        }

        /// <summary>
        /// Every button shares height 50/60, corner radius 20/40 and font size 16/24 by idiom; only
        /// width, border, text colour and background vary. Background is object so an indexer
        /// result such as this["Primary"] can be passed.
        /// </summary>
        private static Style CreateButtonStyle(double phoneWidth, double tabletWidth, bool bordered, Color textColor, object background)
        {
            var style = new Style(typeof(Button));
            style.Setters.Add(CreateSetter(VisualElement.HeightRequestProperty, ByIdiom(50d, 60d)));
            style.Setters.Add(CreateSetter(VisualElement.WidthRequestProperty, ByIdiom(phoneWidth, tabletWidth)));
            // Plain ints here, because the other sizes are doubles but Button.CornerRadius is an
            // int property.
            style.Setters.Add(CreateSetter(Button.CornerRadiusProperty, ByIdiom(20, 40)));
            style.Setters.Add(CreateSetter(Button.FontSizeProperty, ByIdiom(16d, 24d)));
            // For example, Btn_Green_Small_Submit passes true and gets a 2-unit black border at
            // 120 wide on a phone and 240 on a tablet.
            if (bordered)
            {
                style.Setters.Add(CreateSetter(Button.BorderColorProperty, Color.Black));
                style.Setters.Add(CreateSetter(Button.BorderWidthProperty, 2d));
            }
            style.Setters.Add(CreateSetter(View.MarginProperty, new Thickness(10, 10, 10, 0)));
            style.Setters.Add(CreateSetter(Button.FontAttributesProperty, FontAttributes.Bold));
            style.Setters.Add(CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.Center));
            style.Setters.Add(CreateSetter(Button.TextColorProperty, textColor));
            style.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, background));
            return style;
        }

        /// <summary>
        /// An instance method because it reads PrimaryFont and EntryDefaultColor from this
        /// dictionary, which must already hold them.
        /// </summary>
        private Style CreateEntryStyle(double phoneWidth, double tabletWidth)
        {
            return new Style(typeof(Entry))
            {
                Setters =
                {
                    CreateSetter(VisualElement.HeightRequestProperty, ByIdiom(50d, 60d)),
                    CreateSetter(VisualElement.WidthRequestProperty, ByIdiom(phoneWidth, tabletWidth)),
                    CreateSetter(Entry.FontSizeProperty, ByIdiom(18d, 25d)),
                    CreateSetter(Entry.FontAttributesProperty, FontAttributes.None),
                    CreateSetter(Entry.FontFamilyProperty, this["PrimaryFont"]),
                    CreateSetter(Entry.TextColorProperty, this["EntryDefaultColor"]),
                    CreateSetter(InputView.KeyboardProperty, Keyboard.Text),
                    CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.Center)
                }
            };
        }

        /// <summary>
        /// Puts a title label and the given logo in a vertical stack, then places the stack in the
        /// middle of three grid columns.
        /// </summary>
        private ContentView CreateHeaderTitleView(string logoSource)
        {
            var header = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, 10) : new Thickness(0),
                Style = (Style)this["HeaderStackLayout"]
            };
            // Attached grid positions are set on the stack before it is added, which puts it in
            // row 0, column 1.
            Grid.SetRow(header, 0);
            Grid.SetColumn(header, 1);

            header.Children.Add(new Label
            {
                Text = "Training App",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)this["HeaderLabel"]
            });

            header.Children.Add(new Image
            {
                Source = logoSource,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)this["HeaderImage"]
            });

            // The trailing column is fixed at 120 units on iOS and 65 on Android. On any other
            // platform it is star-sized, so it shares the remaining width evenly with the middle
            // column.
            GridLength trailingWidth;
            if (Device.RuntimePlatform == Device.iOS)
                trailingWidth = new GridLength(120);
            else if (Device.RuntimePlatform == Device.Android)
                trailingWidth = new GridLength(65);
            else
                trailingWidth = GridLength.Star;

            var grid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = trailingWidth }
                }
            };
            grid.Children.Add(header);

            // The view is built once and stored as a resource, so every lookup of the key returns
            // this same instance.
            return new ContentView { Content = grid };
        }
    }
}
