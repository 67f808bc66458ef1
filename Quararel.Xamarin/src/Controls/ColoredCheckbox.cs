/*
 * A horizontal row made of a platform CheckBox followed by a black label. The bindable properties
 * on this control drive both children through bindings whose source is the control itself. Those
 * bindings therefore work whatever BindingContext the control has.
 */
using Xamarin.Forms;
using FormsLabel = Xamarin.Forms.Label;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// A check box in CheckedColor followed by its Label text.
    /// </summary>
    public class ColoredCheckbox : StackLayout
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(ColoredCheckbox), false, BindingMode.TwoWay);

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(ColoredCheckbox), null);

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        /// <summary>
        /// -1 keeps the platform's default label size.
        /// </summary>
        public static readonly BindableProperty LabelFontSizeProperty =
            BindableProperty.Create(nameof(LabelFontSize), typeof(double), typeof(ColoredCheckbox), -1d);

        /// <summary>
        /// FontSizeConverter lets XAML supply named sizes as well as numbers.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double LabelFontSize
        {
            get => (double)GetValue(LabelFontSizeProperty);
            set => SetValue(LabelFontSizeProperty, value);
        }

        public static readonly BindableProperty CheckedColorProperty =
            BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(ColoredCheckbox), Color.Default);

        public Color CheckedColor
        {
            get => (Color)GetValue(CheckedColorProperty);
            set => SetValue(CheckedColorProperty, value);
        }

        public ColoredCheckbox()
        {
            // Horizontal orientation puts the box first and the label text to its right.
            Orientation = StackOrientation.Horizontal;

            var checkBox = new CheckBox { VerticalOptions = LayoutOptions.Center };
            // The binding is two-way, so a tap on the box updates IsChecked, and setting IsChecked
            // in code redraws the box.
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(IsChecked), BindingMode.TwoWay, source: this));
            // CheckedColor starts as Color.Default, which leaves the box in the platform's own
            // color.
            checkBox.SetBinding(CheckBox.ColorProperty, new Binding(nameof(CheckedColor), source: this));

            // The label's text color is fixed to black and is not exposed as a property.
            var label = new FormsLabel { TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            label.SetBinding(FormsLabel.TextProperty, new Binding(nameof(Label), source: this));
            label.SetBinding(FormsLabel.FontSizeProperty, new Binding(nameof(LabelFontSize), source: this));

            Children.Add(checkBox);
            Children.Add(label);
        }
    }
}
