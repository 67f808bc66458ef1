/*
 * Provides a single shared DevicesStyleGeneral resource dictionary for reuse across the app.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ReSharper disable once CheckNamespace
namespace SafetyTraining
{
    public partial class DevicesStyleGeneral : ResourceDictionary
    {
        /// <summary>
        /// The property is getter-only with an initializer, so every access returns the same
        /// instance.
        /// </summary>
        public static DevicesStyleGeneral SharedInstance { get; } = new DevicesStyleGeneral();
    }
}
