/*
 * Code-behind that builds this resource dictionary's styles from its compiled XAML when an
 * instance is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultStyles : ResourceDictionary
    {
        public DefaultStyles()
        {
            InitializeComponent();
        }
    }
}
