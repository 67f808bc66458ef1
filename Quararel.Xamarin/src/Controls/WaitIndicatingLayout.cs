/*
 * An AbsoluteLayout whose constructor adds a full-size, half-transparent black cover holding a
 * spinner and a message. The cover's visibility, the spinner and the message text are all bound to
 * this layout's own IsBusy and BusyMessage. Each time IsBusy turns on, the cover is moved above
 * every other child, including children added after it.
 */
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// An AbsoluteLayout that covers its children with a spinner and BusyMessage while IsBusy.
    /// The cover is raised above the other children each time IsBusy turns on.
    /// </summary>
    public class WaitIndicatingLayout : AbsoluteLayout
    {
        /// <summary>
        /// Created in the constructor and kept here so the IsBusy callback can raise it.
        /// </summary>
        readonly StackLayout _BusyCover;

        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(WaitIndicatingLayout), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var layout = (WaitIndicatingLayout)bindable;
                    // RaiseChild moves the cover to the top of the drawing order. Without it,
                    // children added after the constructor would draw over the cover. Nothing is
                    // done when IsBusy turns off, because the visibility binding hides the cover.
                    if ((bool)newValue) layout.RaiseChild(layout._BusyCover);
                });

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public static readonly BindableProperty BusyMessageProperty =
            BindableProperty.Create(nameof(BusyMessage), typeof(string), typeof(WaitIndicatingLayout), null);

        public string BusyMessage
        {
            get => (string)GetValue(BusyMessageProperty);
            set => SetValue(BusyMessageProperty, value);
        }

        public WaitIndicatingLayout()
        {
            var indicator = new ActivityIndicator { Color = Color.White };
            // The spinner only runs while busy, so it does no work while the cover is hidden.
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsBusy), source: this));
            var message = new Label { TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            message.SetBinding(Label.TextProperty, new Binding(nameof(BusyMessage), source: this));

            _BusyCover = new StackLayout
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                Padding = 20,
                Children = { new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, Children = { indicator, message } } }
            };
            // A bound IsVisible hides the cover, and so lets taps through to the content, whenever
            // IsBusy is false.
            _BusyCover.SetBinding(IsVisibleProperty, new Binding(nameof(IsBusy), source: this));
            // With AbsoluteLayoutFlags.All, the bounds (0, 0, 1, 1) are proportions, so the cover
            // fills the whole layout at any size.
            SetLayoutBounds(_BusyCover, new Rectangle(0, 0, 1, 1));
            SetLayoutFlags(_BusyCover, AbsoluteLayoutFlags.All);
            Children.Add(_BusyCover);
        }
    }
}
