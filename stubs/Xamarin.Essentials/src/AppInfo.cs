// Stands in for Xamarin.Essentials on the phone: the installed app's identity and version.
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string PackageName => "com.safetytraining.app";

        /// <summary>The app's data folder, as Android creates it at install.</summary>
        internal static string DataDirectory => $"/data/data/{PackageName}";
    }

    public static class VersionTracking
    {
        /// <summary>The installed version; it follows version 1.5, whose database the app's 1.5 migrator upgrades.</summary>
        public static string CurrentVersion => "2.0";
    }
}
