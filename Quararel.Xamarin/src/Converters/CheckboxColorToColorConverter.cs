/*
 * A one-way converter that maps the CheckboxColor enum to a drawing color.
 */
using Quararel.Xamarin.Models.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Quararel.Xamarin.Converters
{
    /// <summary>
    /// A CheckboxListItem's CheckboxColor to the color its check box is drawn in.
    /// </summary>
    public class CheckboxColorToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case CheckboxColor.Green: return Color.Green;
                case CheckboxColor.White: return Color.White;
                // Every other value, including null and any other enum member, is drawn black.
                default: return Color.Black;
            }
        }

        /// <summary>
        /// Throws, so this converter can only serve one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
