/*
 * Xamarin.Forms page whose content is built from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SafetyTraining.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditPage : ContentPage
	{
		public EditPage()
		{
			InitializeComponent();
		}
	}
}
