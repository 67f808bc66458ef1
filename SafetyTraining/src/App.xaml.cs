/*
 * Starts the app: registers services in the Splat locator, initialises the Quararel platform,
 * picks the data provider, loads the XAML, adds a style dictionary chosen by screen size, and
 * shows the shell. Services are lazy singletons, so each factory runs on first resolve, and the
 * advertisement and database factories resolve other services at that moment. SetupDataProvider is
 * internal and static, and on each run it swaps the current provider between REST and SQLite to
 * match the online status.
 */
using SafetyTraining.Services;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Quararel.Xamarin.Services;
using Quararel.Xamarin.Models;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace SafetyTraining
{
    public partial class App : Application
    {
        //size of phone or smaller
        private const int _SmallWidthResolution = 460;
        private const int _SmallHeightResolution = 768;

        public App()
        {
            // Must run before SetupDataProvider and GetDatabaseFilePath, which resolve services
            // from the locator and would get null if nothing were registered yet.
            InitializeDi();
 
            Quararel.Xamarin.Platform.Init();
            SetupDataProvider();

            // App.xaml sets a new Resources dictionary, so the styles are added after it.
            InitializeComponent();
            LoadStyles();

            MainPage = new AppShell();
        }

        private void LoadStyles()
        {
            ResourceDictionary StyleResource = DevicesStyleGeneral.SharedInstance;

            // Small devices get the small dictionary instead of the general one, so only one of
            // the two is added.
            if (App.IsASmallDevice())
            {
                StyleResource = DevicesStyleSmall.SharedInstance;
            }

            Resources.Add(StyleResource);
        }

        private void InitializeDi()
        {
            Locator.CurrentMutable.RegisterLazySingleton<IVariables>(() =>
            {
                return new Variables();
            });

            Locator.CurrentMutable.RegisterLazySingleton<IRestService>(() =>
            {
                return new RestService();
            });

            Locator.CurrentMutable.RegisterLazySingleton<IRoutingService>(() =>
            {
                return new ShellRoutingService();
            });

            Locator.CurrentMutable.RegisterLazySingleton<IIdentityService>(() =>
            {
                return new IdentityService();
            });

            Locator.CurrentMutable.RegisterLazySingleton<IDialogService>(() =>
            {
                return new DialogService();
            });

            Locator.CurrentMutable.RegisterLazySingleton<IFileManager>(() =>
            {
                return new FileManager();
            });

            Locator.CurrentMutable.RegisterLazySingleton<IAdvertisementProvider>(() =>
            {
                // Runs on the first resolve of the advertisement provider, and also forces
                // creation of the REST service singleton to build the request headers.
                var headers = Locator.Current.GetService<IRestService>().CreateServiceParameters();
                Locator.Current.GetService<IVariables>();
                return new WebServiceAdvertisementProvider(RestService.GetAdsUrl, headers);
            });

            Locator.CurrentMutable.RegisterLazySingleton<IMenuItemDatabase>(() =>
            {
                return new SqliteDatabase(GetDatabaseFilePath());
            });

            //do last so current provider set correctly
            Locator.CurrentMutable.RegisterLazySingleton<IDataProviderObservable>(() =>
            {
                return new DataProviderObservable(); 
            });
        }

        internal static void SetupDataProvider()
        {
            var provider = Locator.Current.GetService<IDataProviderObservable>();
            var variables = Locator.Current.GetService<IVariables>();
            // Compares against the exact string "online", so any other value, including null,
            // selects SQLite. The type checks keep the existing provider when the status has not
            // changed, so a repeat call does nothing.
            if (variables.OnlineStatus == "online" && !(provider.CurrentDataProvider is RestService))
            {
                provider.SetNewProvider(new RestService());
            }
            else if (variables.OnlineStatus != "online" && !(provider.CurrentDataProvider is SqliteDatabase))
            {
                provider.SetNewProvider(new SqliteDatabase(GetDatabaseFilePath()));
            }
        }

        public static string GetDatabaseFilePath()
        {
            // Delegates to the registered IFileManager, so it depends on InitializeDi having
            // already run.
            return Locator.Current.GetService<IFileManager>().GetDatabaseFilePath();
        }

        public static bool IsASmallDevice()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            // Casting to int drops fractional pixels before the division by density, which is done
            // in floating point.
            var width = (int)displayInfo.Width;
            var height = (int)displayInfo.Height;
            var density = displayInfo.Density;

            // Divided by the exact density, so a 1080x2340 screen at density 3 gives 360x780 and is
            // not small, while 1080x1920 at 2.625 gives about 411x731 and is.
            var deviceWidth = width / density;
            var deviceHeight = height / density;

            // Both limits are inclusive and both must hold, so a 480x700 logical screen is not
            // small because its width exceeds 460.
            return (deviceWidth <= _SmallWidthResolution && deviceHeight <= _SmallHeightResolution);
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
