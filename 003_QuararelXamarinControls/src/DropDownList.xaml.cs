using Quararel.Xamarin.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DropDownList : PrimaryControlBase
	{
	}
}
