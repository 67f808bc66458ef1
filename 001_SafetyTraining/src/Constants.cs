using System;
using SQLite;

namespace SafetyTraining
{
    /// <summary>
    /// Every member is a const, so its value is copied into each calling assembly at compile time.
    /// After changing a value, rebuild every project that uses it.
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

        #endregion

        #region OAuthConstants
        public const string OAuthTokenURL = "https://login.microsoftonline.com/common/oauth2/token";
        public const string OAuthLoginURL = "https://login.microsoftonline.com/common/oauth2/authorize";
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
