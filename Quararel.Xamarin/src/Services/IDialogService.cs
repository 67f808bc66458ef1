/*
 * Alert contract for view models such as EmailViewModel: plain messages, and yes/no questions
 * answered as a bool.
 */
using System.Threading.Tasks;

namespace Quararel.Xamarin.Services
{
    public interface IDialogService
    {
        Task DisplayAlert(string message);
        Task DisplayAlert(string title, string message, string cancel = "OK");
        Task<bool> DisplayYesNoAlert(string title, string message, string accept = "Yes", string cancel = "No");
    }
}
