/*
 * Code-behind for a compiled-XAML Xamarin.Forms page with no logic of its own.
 */
using SafetyTraining.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        public LoadingPage()
        {
            // Builds the controls declared in XAML; without it the page stays empty.
            InitializeComponent();
        }
    }
}
