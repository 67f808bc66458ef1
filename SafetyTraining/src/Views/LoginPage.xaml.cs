using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            // Builds the XAML, which creates the LoginViewModel that LoginContent binds to.
            InitializeComponent();
        }
    }
}
