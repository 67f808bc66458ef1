/*
 * Creating a DropDownList runs InitializeComponent to build its parts before use.
 */
using Xamarin.Forms;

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
