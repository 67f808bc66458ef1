/*
 * Stores per-user app settings and login data on the device, and decides whether the device counts
 * as a tablet. Plain settings go through Preferences, which returns a default when a key is
 * absent. The pass code and both tokens go through SecureStorage, and its async calls are blocked
 * on so the properties stay synchronous. Each property maps to one key constant, so the class
 * keeps no in-memory state and the device store is the only shared state. IsTablet reads device
 * info and display metrics again on each call.
 */
using System;
using Xamarin.Essentials;

namespace SafetyTraining
{
    /// <summary>
    /// Keeps each setting in Xamarin.Essentials Preferences, and the pass code and tokens in its
    /// SecureStorage, so values outlive app restarts; every getter reads storage and every setter
    /// writes it at once.
    /// </summary>
    public class Variables : IVariables
    {
        /// <summary>
        /// Decides from the platform string first, and uses screen size only when the platform
        /// matches neither case.
        /// </summary>
        public bool IsTablet()
        {
            var device = DeviceInfo.Idiom.ToString();
            var platform = DeviceInfo.Platform.ToString();
            var displayInfo = DeviceDisplay.MainDisplayInfo;

            // Matching is exact and case-sensitive against these lowercase strings; any platform
            // that matches neither goes on to the size test below.
            switch (platform)
            {
                case "ipad":
                    return true;

                case "android":
                    return device == "tablet";
            }

            // Divides pixel height and width by density and takes the shorter side. For example,
            // 1536 by 2048 pixels at density 2 gives 768, which passes the 460 threshold, while
            // 720 by 1280 at density 2 gives 360 and fails.
            var minSize = Math.Min(displayInfo.Height / displayInfo.Density, displayInfo.Width / displayInfo.Density);
            return minSize >= 460;
        }

        #region Variables

        /// <summary>
        /// Storage keys; renaming one makes its property stop finding values already saved under
        /// the old key.
        /// </summary>
        private const string _AccountId = "AccountID";
        private const string _TrainingUserId = "TrainingUserid";
        private const string _JobStat = "online";
        private const string _UuId = "uuid";
        private const string _UsersLogin = "UsersLogin";
        private const string _PassCode = "PassCode";
        private const string _UsersEmail = "UsersEmail";
        private const string _UsersFullName = "UsersFullName";
        private const string _Auth = "Auth";
        private const string _CanStartNewTrainings = "CanStartNewTrainings";
        private const string _AccessToken = "AccessToken";
        private const string _RefreshToken = "RefreshToken";
        private const string _OnlineStatus = "OnlineStatus";
        private const string _EmailCCOne = "emailCCOne";
        private const string _EmailCCTwo = "emailCCTwo";
        private const string _EmailCCThree = "emailCCThree";

        #endregion



        #region Setting Variables


        public string JobStat
        {
            get => Preferences.Get(_JobStat, "");
            set => Preferences.Set(_JobStat, value);
        }

        /// <summary>
        /// Integer settings read 0 when their key has never been written.
        /// </summary>
        public int Auth
        {
            get => Preferences.Get(_Auth, 0);
            set => Preferences.Set(_Auth, value);
        }


        public int TrainingUserId
        {
            get => Preferences.Get(_TrainingUserId, 0);
            set => Preferences.Set(_TrainingUserId, value);
        }

        public int AccountID
        {
            get => Preferences.Get(_AccountId, 0);
            set => Preferences.Set(_AccountId, value);
        }

        public string UUID
        {
            get => Preferences.Get(_UuId, "");
            set => Preferences.Set(_UuId, value);
        }

        public string UsersLogin {
            get => Preferences.Get(_UsersLogin, "");
            set => Preferences.Set(_UsersLogin, value);
        }

        public string PassCode
        {
            // Blocks on the async read and turns a missing entry, returned as null, into an empty
            // string, so callers never get null.
            get => SecureStorage.GetAsync(_PassCode).Result ?? "";
            // Null is stored as an empty string, and Wait makes the write finish before the setter
            // returns.
            set => SecureStorage.SetAsync(_PassCode, value ?? "").Wait();
        }

        public string UsersEmail
        {
            get => Preferences.Get(_UsersEmail, "");
            set => Preferences.Set(_UsersEmail, value);
        }

        public string CanStartNewTrainings
        {
            // Reads "N" when this setting has never been written.
            get => Preferences.Get(_CanStartNewTrainings, "N");
            set => Preferences.Set(_CanStartNewTrainings, value);
        }

        public string EmailCC1
        {
            get => Preferences.Get(_EmailCCOne, "");
            set => Preferences.Set(_EmailCCOne, value);
        }

        public string EmailCC2
        {
            get => Preferences.Get(_EmailCCTwo, "");
            set => Preferences.Set(_EmailCCTwo, value);
        }

        public string EmailCC3
        {
            get => Preferences.Get(_EmailCCThree, "");
            set => Preferences.Set(_EmailCCThree, value);
        }
        
        public string UsersFullName
        {
            get => Preferences.Get(_UsersFullName, "");
            set => Preferences.Set(_UsersFullName, value);
        }

        /// <summary>
        /// Uses the same blocking, null-to-empty pattern as PassCode, and RefreshToken does the
        /// same.
        /// </summary>
        public string AccessToken
        {
            get => SecureStorage.GetAsync(_AccessToken).Result ?? "";
            set => SecureStorage.SetAsync(_AccessToken, value ?? "").Wait();
        }

        public string RefreshToken
        {
            get => SecureStorage.GetAsync(_RefreshToken).Result ?? "";
            set => SecureStorage.SetAsync(_RefreshToken, value ?? "").Wait();
        }

        public string OnlineStatus
        {
            // When unset, returns the _JobStat constant itself, the literal "online", not the
            // stored JobStat setting.
            get => Preferences.Get(_OnlineStatus, _JobStat);
            set => Preferences.Set(_OnlineStatus, value);
        }
        #endregion
        /// <summary>
        /// Static field set once when the type is initialized; it puts "V " in front of the
        /// installed version string.
        /// </summary>
        public static string AppVersion = "V " + VersionTracking.CurrentVersion;
    }
}
