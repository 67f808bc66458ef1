using Xamarin.Forms;

namespace SafetyTraining
{
    public partial class DevicesStyleSmall : ResourceDictionary
    {
        /// <summary>
        /// Static container with Resource style.
        /// </summary>
        public static DevicesStyleSmall SharedInstance { get; } = new DevicesStyleSmall();
    }
}
