using System;
using SQLite;

namespace SafetyTraining
{
    /// <summary>
    /// The consts are copied into each calling assembly at compile time; after changing one,
    /// rebuild every project that uses it. The server addresses are static readonly, read once
    /// from the environment.
    /// </summary>
    public class Constants
    {
        #region Server and Security Constants

        /// <summary>
        /// The domain for web calls.
        /// </summary>
        public const string ServerDomain = "https://login.vendor.example/";
        public const string SystemKeyPassword = "<SYSTEM_KEY_PASSWORD>";

        /// <summary>
        /// The product ID. The production ID is 3
        /// </summary>
        public const string SafetyDocsProductId = "3";

        /// <summary>
        /// The training service's base address, ending in "/": SAFETYTRAINING_SERVER, e.g.
        /// "http://127.0.0.1:5080/". Every service, document and photo address is built from it.
        /// </summary>
        public static readonly string TrainingServer = FromEnvironment("SAFETYTRAINING_SERVER", "https://api.training-portal.example/");

        /// <summary>
        /// The sign-in authority's base address, ending in "/": SAFETYTRAINING_SIGNIN, e.g.
        /// "http://127.0.0.1:5080/oauth2/".
        /// </summary>
        public static readonly string SignInServer = FromEnvironment("SAFETYTRAINING_SIGNIN", "https://login.microsoftonline.com/common/oauth2/");

        /// <summary>
        /// An unset or blank variable keeps the default.
        /// </summary>
        private static string FromEnvironment(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value.Trim().TrimEnd('/') + "/";
        }

        #endregion

        #region OAuthConstants
        public static readonly string OAuthTokenURL = SignInServer + "token";
        public static readonly string OAuthLoginURL = SignInServer + "authorize";
        public const string OAuthClientId = "<OAUTH_CLIENT_ID>";
        public const string OAuthResponseUrl = "safetytraining://auth";

        #endregion

        #region Database

        /// <summary>
        /// Create makes the database file if it does not exist yet. SharedCache lets connections in
        /// this process share one cache.
        /// </summary>
        public const SQLiteOpenFlags Flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;

        #endregion

        #region Common Strings

        // used for some bit fields in SQLite.
        public const string Yes = "Y";
        /// <summary>
        /// These bit fields are stored as text, so compare them against these exact strings rather
        /// than bools.
        /// </summary>
        public const string No = "N";

        public const string Online = "online";
        public const string Offline = "offline";

        // Used to set parameters for web calls and other boolean type things.
        public const string One = "1";
        public const string Zero = "0";

        /// <summary>
        /// The status codes are single letters that must stay distinct. O means scheduled, not
        /// open.
        /// </summary>
        public const string StatusScheduled = "O";
        public const string StatusInProgress = "S";
        public const string StatusCompleted = "C";
        public const string StatusDeleted = "D";

        public const int FreeAccountsStartingAccountId = 100000;

        public const string DialogOK = "OK";
        public const string DialogCancel = "Cancel";

        #endregion

        #region Routes
        public const string MeetingListPageRoute = "///toolboxtalks";
        public const string ManageUsersPageRoute = "///manageusers";
        public const string EmployeeTrainingPageRoute = "///employeetraining";

        /// <summary>
        /// Absolute Shell routes start with slashes and replace the navigation stack.
        /// </summary>
        public const string LoadingPageRoute = "//loading";
        public const string LoginPageRoute = "///login";
        public const string SettingsPageRoute = "///settings";
        public const string RegistrationPageRoute = "///registration";
        public const string LoginAssistance = "///loginassistance";
        /// <summary>
        /// These relative routes push onto the current stack, so they only resolve beneath a
        /// registered page.
        /// </summary>
        public const string CreateNewRoute = "createnew";

        /// <summary>
        /// Upper bound on how many users a list shows at once.
        /// </summary>
        public const int MaximumShownUsers = 250; // 250 in production

        public const string EditPageRoute = "edit";
        #endregion

        #region ContactInfo
        public const string SubscribePhoneNumber = "(555) 010-0100 ext. 1";
        public const string SalesEmailAddress = "sales@vendor.example";
        public const string InfoEmailAddress = "info@vendor.example";
        #endregion

    }
}
