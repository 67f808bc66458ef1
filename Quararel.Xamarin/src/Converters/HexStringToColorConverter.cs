using System;
using System.Globalization;
using Xamarin.Forms;

namespace Quararel.Xamarin.Converters
{
    /// <summary>
    /// "#RRGGBB" (or "#AARRGGBB") text to a Color; empty text gives Color.Default.
    /// </summary>
    public class HexStringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string hex && !string.IsNullOrWhiteSpace(hex) ? Color.FromHex(hex) : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => ((Color)value).ToHex();
    }
}
