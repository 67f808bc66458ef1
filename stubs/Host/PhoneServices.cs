// Stands in for Xamarin.Forms.Platform.Android's platform services: what Xamarin.Forms asks of the phone
// (main thread, timers, sizes, screen, system styles, storage), answered as an Android phone would.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafetyTraining.Host
{
    /// <summary>
    /// Answers Xamarin.Forms' platform questions for the console host: main-thread work and timers
    /// go through PhonePlatform.BeginInvoke, storage is a folder under PhonePlatform.FilesFolder,
    /// and whatever needs a real phone is a fixed value or a console line.
    /// </summary>
    internal class PhoneServices : IPlatformServices
    {
        private static readonly HttpClient _Http = new HttpClient();

        public bool IsInvokeRequired => !PhonePlatform.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub; on Android the theme follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => PhonePlatform.BeginInvoke(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => PhonePlatform.BeginInvoke(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using var md5 = MD5.Create();
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        // Android's font sizes in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The cancellation token is ignored in this stub, unlike the Android platform, which
        /// passes it on to its request.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => _Http.GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(PhonePlatform.FilesFolder, ".isolated-storage"));

        /// <summary>
        /// Only prints the address in this stub; on Android the address is opened with a view
        /// intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("OPEN URI: " + uri);

        public void QuitApplication() => Console.WriteLine("APP QUIT");

        // There are no native views: every view measures as one line of text.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    }

    // 1080 x 2340 pixels at density 3, upright.
    internal class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;

        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(360, 780);

        public override double ScalingFactor => 3;
    }

    // Animation frames, about 60 a second, on the main thread.
    internal class PhoneTicker : Ticker
    {
        private Timer _Timer;

        protected override void EnableTimer() => _Timer = new Timer(_ => PhonePlatform.BeginInvoke(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            _Timer?.Dispose();
            _Timer = null;
        }
    }

    // The system text styles (Device.Styles) in Android's sizes.
    internal class PhoneResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            Add(resources, Device.Styles.TitleStyleKey, 24);
            Add(resources, Device.Styles.SubtitleStyleKey, 16);
            Add(resources, Device.Styles.BodyStyleKey, 16);
            Add(resources, Device.Styles.CaptionStyleKey, 12);
            Add(resources, Device.Styles.ListItemTextStyleKey, 16);
            Add(resources, Device.Styles.ListItemDetailTextStyleKey, 14);
            return resources;
        }

        private static void Add(ResourceDictionary resources, string key, double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            resources[key] = style;
        }
    }

    // The app's private storage (image cache), a folder under its files.
    internal class FolderStore : IIsolatedStorageFile
    {
        private readonly string _Root;

        public FolderStore(string root)
        {
            _Root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(_Root, path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(_Root, path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(_Root, path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(_Root, path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Path.Combine(_Root, path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Path.Combine(_Root, path), mode, access, share));
    }
}
