using Xamarin.Forms;

namespace Quararel.Xamarin.Models
{
    /// <summary>
    /// A row of a DropDownList: one line of Text, or two when Detail is set.
    /// </summary>
    public class DropDownListItem
    {
        public string Value { get; set; }
        public string Text { get; set; }
        public string Detail { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public Color DetailColor { get; set; } = Color.Default;
        public Color Color { get; set; } = Color.Default;
    }
}
