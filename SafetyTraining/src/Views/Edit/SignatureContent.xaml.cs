/*
 * A reusable Xamarin.Forms view whose content comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views.Edit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureContent : ContentView
    {
        public SignatureContent()
        {
            // Builds the XAML-declared children; without this call the view shows nothing.
            InitializeComponent();
        }

    }
}
