using Quararel.Xamarin.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    public partial class DropDownList : PrimaryControlBase
    {
        public DropDownList()
        {
            this.InitializeComponent();
        }
    }
}
