/*
 * Code-behind for a Xamarin.Forms view whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadContent : ContentView
    {
        public DownloadContent()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
