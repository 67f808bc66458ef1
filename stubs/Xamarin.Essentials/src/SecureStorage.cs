// Stands in for Xamarin.Essentials on the phone: secure storage. Android encrypts these values with a key from its
// keystore; this machine has no keystore, so they are kept in a preferences file of their own, apart from the app's.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static string SharedName => $"{AppInfo.PackageName}.xamarinessentials";

        public static Task<string> GetAsync(string key) => Task.FromResult(Preferences.Get(key, null, SharedName));

        public static Task SetAsync(string key, string value)
        {
            Preferences.Set(key, value, SharedName);
            return Task.CompletedTask;
        }
    }
}
