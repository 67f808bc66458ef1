/*
 * Value converter for header bindings. Convert returns one of two views that are set as
 * properties, and ConvertBack throws, so it only works in one-way bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SafetyTraining.Converters
{
    /// <summary>
    /// Picks the page header: OnlineView for true, OfflineView otherwise.
    /// </summary>
    public class BoolToHeaderViewConverter : IValueConverter
    {
        public View OnlineView { get; set; }
        public View OfflineView { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as offline, so OfflineView is returned.
            return value is bool isOnline && isOnline ? OnlineView : OfflineView;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
