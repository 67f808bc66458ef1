// Stands in for the Android platform under the app: one main thread with its message loop, the device services
// Xamarin.Forms asks the platform for, the alert and action sheet dialogs, the app's data folders, and the start.
// Program runs it for a person at the console; tests drive the app through the same calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafetyTraining.Host
{
    public static class PhonePlatform
    {
        private static readonly BlockingCollection<Action> _MainQueue = new BlockingCollection<Action>();
        private static readonly object _InitLock = new object();
        private static readonly object _Subscriber = new object();
        private static Thread _MainThread;

        /// <summary>The app's data folder, as Android creates it at install; uninstalling deletes it.</summary>
        public static string DataFolder => $"/data/data/{AppInfo.PackageName}";

        /// <summary>The app's files folder: Android's Personal folder, with LocalApplicationData in .local/share.</summary>
        public static string FilesFolder => Path.Combine(DataFolder, "files");

        /// <summary>This machine's HOME before Init pointed it at FilesFolder; give it back to child processes.</summary>
        public static string MachineHome { get; } = Environment.GetEnvironmentVariable("HOME");

        /// <summary>
        /// The person's answers to the next dialogs: bool (or the button text) for a two-button alert, the button
        /// text for an action sheet. Empty: alerts are accepted and action sheets get their first button.
        /// One-button alerts take no answer.
        /// </summary>
        public static ConcurrentQueue<object> Answers { get; } = new ConcurrentQueue<object>();

        /// <summary>Each alert and action sheet shown, as printed ("ALERT: title | message -> button").</summary>
        public static List<string> Alerts { get; } = new List<string>();

        /// <summary>Each screen reached, as printed ("SCREEN: location | title (page class)").</summary>
        public static List<string> Screens { get; } = new List<string>();

        /// <summary>Exceptions nothing caught on the main thread (on a phone, each would close the app).</summary>
        public static List<Exception> Errors { get; } = new List<Exception>();

        public static bool IsMainThread => Thread.CurrentThread == _MainThread;

        public static void Init()
        {
            lock (_InitLock)
            {
                if (_MainThread != null)
                {
                    return;
                }

                CreateDataFolders();
                // Android gives the app its files folder as home and Personal, with LocalApplicationData inside it.
                Environment.SetEnvironmentVariable("HOME", FilesFolder);
                Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", FilesFolder);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);

                Device.PlatformServices = new PhoneServices();
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, PhoneResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(_Subscriber, Page.AlertSignalName, OnAlert);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(_Subscriber, Page.ActionSheetSignalName, OnActionSheet);

                _MainThread = new Thread(MainLoop) { Name = "main", IsBackground = true };
                _MainThread.Start();
            }
        }

        /// <summary>Starts the app as the launcher does: creates it, starts it and shows its main page.</summary>
        public static App StartApp()
        {
            Init();
            return Invoke(() =>
            {
                var app = new App();
                Application.Current = app;
                app.DescendantAdded += (sender, e) => EnablePlatform(e.Element);
                app.ModalPushing += (sender, e) => EnablePlatform(e.Modal);
                app.ModalPopped += (sender, e) => e.Modal.IsPlatformEnabled = false;
                EnablePlatform(app.MainPage);
                app.SendStart();
                app.MainPage.SendAppearing();
                if (app.MainPage is Shell shell)
                {
                    shell.Navigated += Shell_Navigated;
                    shell.PropertyChanged += Shell_PropertyChanged;
                    ShowCurrentItem(shell);
                }
                return app;
            });
        }

        /// <summary>Uninstalls and reinstalls the app: deletes its data folder, and forgets what was recorded.</summary>
        public static void Reset()
        {
            Init();
            // Uninstalling ends the app's process, and with it the connection SqliteDatabase keeps in a static field.
            var connection = typeof(Services.SqliteDatabase).GetField("_Connection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            (connection.GetValue(null) as SQLite.SQLiteAsyncConnection)?.CloseAsync().Wait();
            connection.SetValue(null, null);
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
            CreateDataFolders();
            lock (Alerts) Alerts.Clear();
            lock (Screens) Screens.Clear();
            lock (Errors) Errors.Clear();
            while (Answers.TryDequeue(out _)) { }
            lock (Email.Drafts) Email.Drafts.Clear();
            lock (Launcher.Opened) Launcher.Opened.Clear();
            MediaPicker.PhotoPath = null;
        }

        public static void BeginInvoke(Action action) => _MainQueue.Add(action);

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public static T Invoke<T>(Func<T> function)
        {
            if (IsMainThread)
            {
                return function();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvoke(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action) => Invoke(() =>
        {
            action();
            return true;
        });

        /// <summary>Starts the asynchronous function on the main thread; the task ends when it does.</summary>
        public static Task<T> Run<T>(Func<Task<T>> function)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvoke(async () =>
            {
                try
                {
                    done.SetResult(await function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static Task Run(Func<Task> function) => Run(async () =>
        {
            await function();
            return true;
        });

        /// <summary>Checks the condition on the main thread until it holds (true) or the time is up (false).</summary>
        public static async Task<bool> WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            DateTime end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
            while (!Invoke(condition))
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                await Task.Delay(50);
            }
            return true;
        }

        internal static void Print(List<string> record, string line)
        {
            lock (record)
            {
                record.Add(line);
            }
            Console.WriteLine(line);
        }

        private static void CreateDataFolders()
        {
            Directory.CreateDirectory(DataFolder);
            Directory.CreateDirectory(Path.Combine(FilesFolder, ".local", "share"));
        }

        private static void MainLoop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            foreach (Action action in _MainQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    lock (Errors)
                    {
                        Errors.Add(e);
                    }
                    Console.WriteLine("UNHANDLED: " + e);
                }
            }
        }

        // What the renderers do for each element they show; a page that is not platform-enabled holds its dialogs.
        private static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                EnablePlatform(child);
            }
        }

        // Shell sends Navigated once the new content has appeared, which needs its page. The event's own state can
        // be an earlier step of a navigation made of several, so the shell's state is printed.
        private static void Shell_Navigated(object sender, ShellNavigatedEventArgs e)
        {
            var shell = (Shell)sender;
            Print(Screens, $"SCREEN: {shell.CurrentState?.Location} | {shell.CurrentPage?.Title} ({shell.CurrentPage?.GetType().Name})");
        }

        private static void Shell_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Shell.CurrentState))
            {
                BeginInvoke(() => ShowCurrentItem((Shell)sender));
            }
        }

        // What the Shell renderers do after a navigation: the content now shown gets its page (made from its
        // template the first time), which then appears.
        private static void ShowCurrentItem(Shell shell)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController current)
            {
                current.GetOrCreateContent();
            }
        }

        private static void OnAlert(Page page, AlertArguments args)
        {
            // A one-button alert only has its cancel button.
            bool answer = args.Accept != null;
            if (args.Accept != null && Answers.TryDequeue(out object given))
            {
                answer = given is string text ? text == args.Accept : (bool)given;
            }
            Print(Alerts, $"ALERT: {args.Title} | {args.Message} -> {(answer ? args.Accept : args.Cancel)}");
            BeginInvoke(() => args.SetResult(answer));
        }

        private static void OnActionSheet(Page page, ActionSheetArguments args)
        {
            string[] buttons = new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Cancel }).Where(b => b != null).ToArray();
            string answer = (args.Buttons ?? Enumerable.Empty<string>()).FirstOrDefault() ?? buttons.FirstOrDefault();
            if (Answers.TryDequeue(out object given))
            {
                answer = (string)given;
            }
            Print(Alerts, $"ACTION SHEET: {args.Title} | {string.Join(", ", buttons)} -> {answer}");
            BeginInvoke(() => args.SetResult(answer));
        }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => BeginInvoke(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
