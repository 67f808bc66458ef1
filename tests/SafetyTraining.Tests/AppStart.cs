using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SafetyTraining.Host;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

// Xamarin.Forms keeps one application, one main thread and one set of preferences per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SafetyTraining.Tests
{
    /// <summary>
    /// Starts the app as the README's start does: the training service replacement on a free loopback port, the two
    /// settings pointing at it, the host example's phone platform, then a fresh install of the app.
    /// </summary>
    public static class AppStart
    {
        static Process _Service;
        static string _ServiceFolder;
        static readonly object _Lock = new object();

        public static string ServerUrl { get; private set; }

        /// <summary>Starts the service once per test run, and again after StopService; the app reads the settings once.</summary>
        public static void StartService()
        {
            lock (_Lock)
            {
                if (_Service != null)
                {
                    if (_Service.HasExited) RunService();
                    return;
                }
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                ServerUrl = $"http://127.0.0.1:{port}/";
                Environment.SetEnvironmentVariable("SAFETYTRAINING_SERVER", ServerUrl);
                Environment.SetEnvironmentVariable("SAFETYTRAINING_SIGNIN", ServerUrl + "oauth2/");

                var testFolder = Path.GetDirectoryName(typeof(AppStart).Assembly.Location);
                var configuration = new DirectoryInfo(testFolder).Parent.Name;
                var root = testFolder;
                while (!File.Exists(Path.Combine(root, "SafetyTraining.sln"))) root = Path.GetDirectoryName(root);
                _ServiceFolder = Path.Combine(root, "stubs", "TrainingService", "bin", configuration, "net10.0");
                AppDomain.CurrentDomain.ProcessExit += (s, e) => StopService();
                RunService();
            }
        }

        /// <summary>Starts the service anew on the same address, with its seed data only.</summary>
        public static void ReseedService()
        {
            StartService();
            lock (_Lock)
            {
                StopService();
                RunService();
            }
        }

        /// <summary>Stops the service, as when the phone cannot reach it.</summary>
        public static void StopService()
        {
            try { _Service.Kill(true); _Service.WaitForExit(); } catch { }
        }

        static void RunService()
        {
            var start = new ProcessStartInfo("dotnet", $"TrainingService.dll --urls {ServerUrl.TrimEnd('/')}")
            {
                WorkingDirectory = _ServiceFolder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["HOME"] = PhonePlatform.MachineHome;
            _Service = Process.Start(start);
            _Service.OutputDataReceived += (s, e) => { };
            _Service.BeginOutputReadLine();
            _Service.BeginErrorReadLine();

            using var http = new HttpClient();
            for (var i = 0; ; i++)
            {
                try
                {
                    if (http.GetAsync(ServerUrl + "outbox").Result.IsSuccessStatusCode) break;
                }
                catch when (i < 200)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            // Another program took the port between choosing it and the service's start.
            if (_Service.HasExited) throw new InvalidOperationException("The training service did not start on " + ServerUrl);
        }

        /// <summary>
        /// A fresh install started from the launcher; <paramref name="preferences"/> are what an earlier run saved.
        /// </summary>
        public static App Start(params (string Key, object Value)[] preferences)
        {
            StartService();
            PhonePlatform.Reset();
            foreach (var (key, value) in preferences)
            {
                if (value is int number) Preferences.Set(key, number);
                else Preferences.Set(key, (string)value);
            }
            return PhonePlatform.StartApp();
        }

        /// <summary>
        /// A saved sign-in of dana (account 1001, allowed to start trainings) on her registered phone: the start verifies
        /// the device and lands on Toolbox Talks with the account's menu.
        /// </summary>
        public static async Task<App> StartSignedIn()
        {
            var app = Start(("Auth", 1), ("UsersLogin", "dana"), ("uuid", "PHONE-DANA-0001"), ("AccountID", 1001),
                ("TrainingUserid", 1), ("UsersEmail", "dana.reyes@acme.test"));
            Assert.True(await PhonePlatform.WaitUntil(() => Location() == "//toolboxtalks"), Location());
            return app;
        }

        public static string Location() => Shell.Current?.CurrentState?.Location?.OriginalString;

        /// <summary>The page the person sees: the top of the Shell's stack, or a modal over it.</summary>
        public static Page CurrentPage() => PhonePlatform.Invoke(() =>
            Shell.Current.Navigation.ModalStack.LastOrDefault() ?? Shell.Current.CurrentPage);

        public static Task<bool> ScreenIs<TPage>() where TPage : Page =>
            PhonePlatform.WaitUntil(() => CurrentPage() is TPage);

        public static Task<bool> AlertShown(string text) =>
            PhonePlatform.WaitUntil(() => { lock (PhonePlatform.Alerts) return PhonePlatform.Alerts.Any(a => a.Contains(text)); });

        /// <summary>The emails the service would have sent.</summary>
        public static async Task<JArray> Outbox()
        {
            using var http = new HttpClient();
            return JArray.Parse(await http.GetStringAsync(ServerUrl + "outbox"));
        }

        /// <summary>The element and every element below it, in tree order.</summary>
        public static IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        /// <summary>The first element of the type (that matches) at or below the element, else null.</summary>
        public static T Find<T>(Element element, Func<T, bool> match = null) where T : Element =>
            PhonePlatform.Invoke(() => All(element).OfType<T>().FirstOrDefault(x => match == null || match(x)));

        /// <summary>Goes to the Shell route and returns the view model of the page shown there.</summary>
        public static async Task<T> Open<T>(string route)
        {
            await PhonePlatform.Run(() => Shell.Current.GoToAsync(route));
            Assert.True(await PhonePlatform.WaitUntil(() => CurrentPage().BindingContext is T), Location());
            return PhonePlatform.Invoke(() => (T)CurrentPage().BindingContext);
        }
    }
}
