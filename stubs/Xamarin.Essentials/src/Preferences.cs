// Stands in for Xamarin.Essentials on the phone: the app's shared preferences, kept in a JSON file in its data folder.
using System.IO;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object _Lock = new object();

        private static string DefaultName => $"{AppInfo.PackageName}_preferences";

        private static string FilePath(string sharedName) => Path.Combine(AppInfo.DataDirectory, "shared_prefs", $"{sharedName}.json");

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue, DefaultName);

        public static string Get(string key, string defaultValue, string sharedName) => Get<string>(key, defaultValue, sharedName);

        public static int Get(string key, int defaultValue) => Get<int>(key, defaultValue, DefaultName);

        /// <summary>
        /// A null value is stored as JSON null, so Get then returns null rather than its default;
        /// the real Preferences removes the key.
        /// </summary>
        public static void Set(string key, string value) => Set(key, (JToken)value, DefaultName);

        public static void Set(string key, string value, string sharedName) => Set(key, (JToken)value, sharedName);

        public static void Set(string key, int value) => Set(key, (JToken)value, DefaultName);

        private static T Get<T>(string key, T defaultValue, string sharedName)
        {
            lock (_Lock)
            {
                return Load(sharedName).TryGetValue(key, out JToken value) ? value.ToObject<T>() : defaultValue;
            }
        }

        private static void Set(string key, JToken value, string sharedName)
        {
            lock (_Lock)
            {
                JObject values = Load(sharedName);
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath(sharedName)));
                File.WriteAllText(FilePath(sharedName), values.ToString());
            }
        }

        // Read on every call, so a file removed between runs (a fresh install) reads as empty.
        private static JObject Load(string sharedName) => File.Exists(FilePath(sharedName)) ? JObject.Parse(File.ReadAllText(FilePath(sharedName))) : new JObject();
    }
}
