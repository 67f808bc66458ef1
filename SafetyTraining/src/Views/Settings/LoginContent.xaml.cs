/*
 * Code-behind for a compiled-XAML Xamarin.Forms content view, whose constructor only loads its
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views.Settings
{
	// https://stackoverflow.com/questions/59096087/xaml-file-compilation-in-xamarin-forms/59121714#59121714
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginContent : ContentView
    {
        public LoginContent()
        {
            // This builds the view's elements from its XAML, so it must run before any named
            // element is touched.
            InitializeComponent(); //Generated , do not modify
        }
    }
}
