/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views.Edit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailContent : ContentView
    {
        public EmailContent()
        {
            // Builds the XAML-declared child elements; named ones stay null until it runs.
            InitializeComponent();
        }
    }
}
