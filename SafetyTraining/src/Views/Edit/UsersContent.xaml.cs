/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views.Edit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersContent : ContentView
    {
        public UsersContent()
        {
            // Builds the XAML layout; named elements are unset before this call.
            InitializeComponent();
        }
    }
}
