using System;
using System.Globalization;
using SafetyTraining.Models;
using Xamarin.Forms;

namespace SafetyTraining.Converters
{
    /// <summary>
    /// Shows an attendee as signed (the selected signature icon) once a signature file is stored.
    /// </summary>
    public class UserToSignatureIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var user = value as EventUser;
            return ImageSource.FromFile(string.IsNullOrWhiteSpace(user?.SignatureFile) ? "signatureNav.png" : "signatureNav_sel.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
