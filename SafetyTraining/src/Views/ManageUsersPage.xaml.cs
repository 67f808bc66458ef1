/*
 * Code-behind for a Xamarin.Forms page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SafetyTraining.ViewModels;
using SQLite;

namespace SafetyTraining.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ManageUsersPage : ContentPage
	{
		public ManageUsersPage()
		{
			// Builds the XAML-defined controls, so named elements are null until this runs.
			InitializeComponent();
		}
		
	}
}
