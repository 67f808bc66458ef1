/*
 * Xamarin.Forms page whose layout comes entirely from XAML compiled at build time, with no
 * behavior added here.
 */
using Quararel.Xamarin;
using Quararel.Xamarin.Models.Enums;
using SafetyTraining.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingTrackingPage : ContentPage
    {
        public TrainingTrackingPage()
        {
            // Builds the controls declared in XAML, so named elements can only be used after this
            // call.
            InitializeComponent();
        }
    }
}
