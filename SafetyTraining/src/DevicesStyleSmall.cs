using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicesStyleSmall : ResourceDictionary
    {
        public DevicesStyleSmall()
        {
            // Loads the styles of DevicesStyleSmall.Styles.cs; without it the dictionary stays empty.
            InitializeComponent();
        }
    }
}
