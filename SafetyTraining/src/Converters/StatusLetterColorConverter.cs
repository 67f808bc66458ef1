/*
 * Maps a status string to a colour for one-way bindings. The three colours can be set from markup
 * and start as white, yellow and green. A switch on the Constants status values picks among them.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SafetyTraining.Converters
{
    /// <summary>
    /// Colours a meeting by its status letter (Constants.StatusScheduled, StatusInProgress,
    /// StatusCompleted); any other letter gets Color.Default.
    /// </summary>
    public class StatusLetterColorConverter : IValueConverter
    {
        public Color ScheduledColor { get; set; } = Color.White;
        public Color InProgressColor { get; set; } = Color.Yellow;
        public Color CompletedColor { get; set; } = Color.Green;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value becomes null through the as cast and falls to the default branch,
            // just like an unknown letter.
            switch (value as string)
            {
                case Constants.StatusScheduled:
                    return ScheduledColor;
                case Constants.StatusInProgress:
                    return InProgressColor;
                case Constants.StatusCompleted:
                    return CompletedColor;
                default:
                    return Color.Default;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: any write back from the bound target throws.
            throw new NotSupportedException();
        }
    }
}
