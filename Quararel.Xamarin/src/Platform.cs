using Quararel.Xamarin.Controls;
using Xamarin.Forms;

namespace Quararel.Xamarin
{
    public static class Platform
    {
        /// <summary>
        /// Registers the library's own services with the DependencyService; call once at start.
        /// </summary>
        public static void Init()
        {
            DependencyService.Register<IFileHelper, FileHelper>();
        }
    }
}
