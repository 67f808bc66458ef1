/*
 * Code-behind for a Xamarin.Forms page whose XAML markup is compiled ahead of time.
 */
using SafetyTraining.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateNewMeetingPage : ContentPage
    {
        public CreateNewMeetingPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
