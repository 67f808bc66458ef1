/*
 * Xamarin.Forms page whose XAML is compiled at build time; the constructor only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


namespace SafetyTraining.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditSingleSignaturePage : ContentPage
    {
        public EditSingleSignaturePage()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
