/*
 * Code-behind for a content view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views.Edit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoContent : ContentView
    {
        public PhotoContent ()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent ();
        }
    }
}
