using System.Text.RegularExpressions;

namespace SafetyTraining.Utilities
{
    public static class ValidateMethods
    {
        public static bool IsValidEmail(string email)
        {
            var emailRegex = new Regex(@"^[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}$", RegexOptions.IgnoreCase);

            // Regex.IsMatch throws ArgumentNullException for null input.
            return emailRegex.IsMatch(email);
        }
    }
}
