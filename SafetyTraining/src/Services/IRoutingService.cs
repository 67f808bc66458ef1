/*
 * Navigation contract for view models: go to a route, go back, or open the editor for a meeting or
 * for a single signature.
 */
using System.Threading.Tasks;
using SafetyTraining.Models;
using SafetyTraining.ViewModels.Edit;

namespace SafetyTraining.Services
{
    public interface IRoutingService
    {
        Task NavigateTo(string route);
        Task GoBack();
        Task EditSingleSignature(SignaturesViewModel viewModel);
        Task Edit(TrainingEvent trainingEvent);
    }
}
