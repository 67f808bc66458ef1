/*
 * Implements IDialogService by forwarding each alert to Application.Current.MainPage, so a main
 * page must be set before any alert is shown.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Quararel.Xamarin.Services
{
    /// <summary>
    /// Shows alerts on the application's current main page.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <summary>
        /// An alert with an empty title and the default OK button.
        /// </summary>
        public Task DisplayAlert(string message) => DisplayAlert(string.Empty, message);

        public Task DisplayAlert(string title, string message, string cancel = "OK") => Application.Current.MainPage.DisplayAlert(title, message, cancel);

        /// <summary>
        /// Completes with true when the accept button is pressed and false for cancel.
        /// </summary>
        public Task<bool> DisplayYesNoAlert(string title, string message, string accept = "Yes", string cancel = "No") => Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
    }
}
