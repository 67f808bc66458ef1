using System;
using Xamarin.Forms;

namespace Quararel.Xamarin.Helpers
{
    /// <summary>
    /// How many rows a DropDownList shows; the numeric value is the row count. XAML takes the
    /// count itself (VisibleItemCount="8") as well as the names.
    /// </summary>
    [TypeConverter(typeof(ItemCountTypeConverter))]
    public enum ItemCount
    {
        _1 = 1,
        _2 = 2,
        _3 = 3,
        _4 = 4,
        Auto = 5,
        _5 = 5,
        _6 = 6,
        _7 = 7,
        _8 = 8,
        _9 = 9,
        _10 = 10
    }

    public class ItemCountTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (ItemCount)Enum.Parse(typeof(ItemCount), value.Trim());
    }
}
