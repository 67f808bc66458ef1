// Stands in for Xamarin.Essentials on the phone: the app's shared preferences, kept in a JSON file in its data folder.
using System.IO;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object _Lock = new object();

        private static string FilePath => Path.Combine(AppInfo.DataDirectory, "shared_prefs", $"{AppInfo.PackageName}_preferences.json");

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);

        public static int Get(string key, int defaultValue) => Get<int>(key, defaultValue);

        public static void Set(string key, string value) => Set(key, (JToken)value);

        public static void Set(string key, int value) => Set(key, (JToken)value);

        private static T Get<T>(string key, T defaultValue)
        {
            lock (_Lock)
            {
                return Load().TryGetValue(key, out JToken value) ? value.ToObject<T>() : defaultValue;
            }
        }

        private static void Set(string key, JToken value)
        {
            lock (_Lock)
            {
                JObject values = Load();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, values.ToString());
            }
        }

        // Read on every call, so a file removed between runs (a fresh install) reads as empty.
        private static JObject Load() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
    }
}
