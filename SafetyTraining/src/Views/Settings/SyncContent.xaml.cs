/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncContent : ContentView
    {
        public SyncContent()
        {
            // Builds the controls declared in the XAML, so they exist once construction ends.
            InitializeComponent();
        }
    }
}
