using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views.Edit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsContent : ContentView
    {
        /// <summary>
        /// Sets no BindingContext, so the parent must supply Title and Settings.
        /// </summary>
        public SettingsContent()
        {
            InitializeComponent();
        }
    }
}
