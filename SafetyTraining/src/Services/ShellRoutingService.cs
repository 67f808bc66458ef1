/*
 * Navigation through the Xamarin.Forms Shell. Route strings go through GoToAsync, and pages are
 * pushed onto the current navigation stack. Login assistance and registration open as modal pages,
 * which GoBackModal closes.
 */
using System.Threading.Tasks;
using SafetyTraining.ViewModels.Edit;
using SafetyTraining.Views;
using Xamarin.Forms;

namespace SafetyTraining.Services
{
    public class ShellRoutingService : IRoutingService
    {
        public ShellRoutingService()
        {
        }

        public Task NavigateTo(string route)
        {
            return Shell.Current.GoToAsync(route);
        }

        public Task GoBack()
        {
            return Shell.Current.Navigation.PopAsync();
        }

        public Task GoBackModal()
        {
            return Shell.Current.Navigation.PopModalAsync();
        }

        public Task LoginAssistance()
        {
            return Shell.Current.Navigation.PushModalAsync(new LoginAssistance());
        }

        public Task Registration()
        {
            return Shell.Current.Navigation.PushModalAsync(new RegistrationPage());
        }

        public Task EditSingleSignature(SignaturesViewModel viewModel)
        {
            // The page gets the caller's view model as its binding context, so the page and the
            // caller share that object's state.
            var page = new EditSingleSignaturePage {BindingContext = viewModel};
            return Shell.Current.Navigation.PushAsync(page);
        }

        public Task Edit(Models.TrainingEvent trainingEvent)
        {
            // The event is passed through a static field on EditViewModel, set before routing to
            // "edit". A later call overwrites it.
            ViewModels.EditViewModel.PassedMeeting = trainingEvent;
            return NavigateTo("edit");
        }
    }
}
