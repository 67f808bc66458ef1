/*
 * Code-behind for a content view whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SafetyTraining.ViewModels.Edit;

namespace SafetyTraining.Views.Edit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingContent : ContentView
    {
        public TrainingContent()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
