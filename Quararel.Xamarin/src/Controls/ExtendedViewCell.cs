using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// A ViewCell whose highlight color, when selected, the platform's cell renderer takes from
    /// SelectedBackgroundColor.
    /// </summary>
    public class ExtendedViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(ExtendedViewCell), Color.Default);

        public Color SelectedBackgroundColor
        {
            get => (Color)GetValue(SelectedBackgroundColorProperty);
            set => SetValue(SelectedBackgroundColorProperty, value);
        }
    }
}
