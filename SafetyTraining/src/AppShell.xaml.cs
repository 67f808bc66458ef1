/*
 * Builds the app's Shell flyout menu and gates navigation on the shared auth state. The
 * constructor resolves services from the Splat locator, adds a two-item default flyout and an
 * optional Exit section, registers routes, and subscribes to the data-provider observable.
 * GetMenuHttp replaces the stored menu rows with the server's list and rebuilds the flyout through
 * ReLoadMenuFromDB. ReLoadMenuFromDB also runs from OnNext whenever Auth is 1. OnNavigating
 * cancels most routes while Auth is 0, and _IsOnline, set by OnNext, decides whether online-only
 * rows appear.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Quararel.Xamarin.Services;
using System.Collections.Generic;
using SafetyTraining.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using SafetyTraining.Services;
using SafetyTraining.Models;
using Splat;
using Quararel.Xamarin.Pages;
using Quararel.Xamarin.Models;

namespace SafetyTraining
{
	public partial class AppShell : Shell, IObserver<IDataProvider>
	{
        readonly IVariables _Variables;
        readonly IRestService _RestService;

        readonly IMenuItemDatabase _MenuItemDatabase;
        readonly IDialogService _DialogService;

        readonly ICommand _ExitCommand;

        /// <summary>
        /// Stays 0 until OnNavigating sees a non-cancelable navigation to "//loading", then becomes
        /// 1. From then on, cancelable navigations to "//loading" are cancelled.
        /// </summary>
        int _StartUpAuthChecked;

        /// <summary>
        /// exitCommand may be null, as the parameterless constructor passes. In that case no Exit
        /// section is added and OnNavigating skips its "//exit" check.
        /// </summary>
        public AppShell(ICommand exitCommand)
		{
            InitializeComponent();
            // Must be assigned before GetDefaultMenu, because SetupExitShellItem reads it to
            // decide whether to add the Exit section.
            _ExitCommand = exitCommand;

            _Variables = Locator.Current.GetService<IVariables>();
            _RestService = Locator.Current.GetService<IRestService>();
            _MenuItemDatabase = Locator.Current.GetService<IMenuItemDatabase>();
            _DialogService = Locator.Current.GetService<IDialogService>();

            GetDefaultMenu();

            Routing.RegisterRoute("///login", typeof(LoginPage));
            Routing.RegisterRoute("createnew", typeof(CreateNewMeetingPage));
            Routing.RegisterRoute("edit", typeof(EditPage));
            Routing.RegisterRoute("///registration", typeof(RegistrationPage));
            Routing.RegisterRoute("///loginassistance", typeof(LoginAssistance));

            // Subscribing comes last, so any OnNext callback finds _Variables and
            // _MenuItemDatabase already resolved.
            Locator.Current.GetService<IDataProviderObservable>().Subscribe(this);
        }

        public AppShell() : this(null) { }
       
        /// <summary>
        /// Copies CanStartNewTrainings from the server's user settings into the shared variables.
        /// Any exception, including one from a null user, shows an alert and leaves the previous
        /// value in place.
        /// </summary>
        public async Task GetUserSettingsHttp()
        {
            try
            {
                TrainingUser user = await _RestService.GetUserSettings();
                
                _Variables.CanStartNewTrainings = user.CanStartNewTrainings;

            }
            catch
            {
                await _DialogService.DisplayAlert(string.Empty, "Sorry, we were unable to communicate with the server. This may cause unexpected behavior. Please try again later.", "OK");
                
            }
        }
        /// <summary>
        /// Errors are reported by an alert rather than thrown. After the database update, the
        /// flyout is rebuilt from the database in every case.
        /// </summary>
        public async Task GetMenuHttp()
        {
            List<Models.MenuItem> menuItems = null;
            try
            {
                 menuItems = await _RestService.GetMenuAsync();
            }
            catch
            {
                await _DialogService.DisplayAlert(string.Empty, "Sorry, we were unable to communicate with the server. This may cause unexpected behavior. Please try again later.", "OK");
                
            }
           

            // If the request failed, menuItems is null and the stored menu stays for the reload.
            if (menuItems != null)
            {
                // A successful but empty server list still clears the stored rows.
                // ReLoadMenuFromDB then finds no rows and leaves the current flyout untouched.
                if ((await _MenuItemDatabase.GetAllMenuItems()).Count > 0)
                {
                    await _MenuItemDatabase.DeleteAllMenuItems();
                }

                foreach (Models.MenuItem menuItem in menuItems)
                {
                    await _MenuItemDatabase.Save(menuItem);

                }
            }
            await ReLoadMenuFromDB();
            // Runs whether or not the request succeeded, so the user lands on the toolbox talks
            // route after every menu refresh.
            await GoToAsync("///toolboxtalks");

            
        }

        /// <summary>
        /// The loop runs only for i = 1 and 2, so the switch always assigns page, title, route and
        /// icon before the flyout item is built.
        /// </summary>
        void GetDefaultMenu()
        {
            Page page = null;
            string title = "";
            string route = "";
            string icon = "";

            for (int i = 1; i < 3; i++)
            {
                switch (i)
                {
                    case 1:
                        page = new LoginPage();
                        title = "Settings";
                        route = "settings";
                        icon = "icon_about.png";
                        break;
                    case 2:
                        page = GetMainPageInstance();
                        title = "Toolbox Talks";
                        route = "toolboxtalks";
                        icon = "icon_feed.png";
                        break;
                }

                FlyoutItem flyoutItem = new FlyoutItem();
                flyoutItem.Title = title;
                flyoutItem.Icon = icon;

                flyoutItem.Items.Add(new ShellContent()
                {
                    Route = route,
                    Content = page
                });
                Items.Add(flyoutItem);

            }
            SetupExitShellItem();

        }

        /// <summary>
        /// The Exit entry shows a MeetingsListPage as its content. Selecting it is intercepted in
        /// OnNavigating, which runs the exit command and returns without calling the base handler.
        /// </summary>
        void SetupExitShellItem()
        {
            if (this._ExitCommand == null)
            {
                return;
            }

            ShellSection exitItem = new ShellSection
            {
                Title = "Exit",
                Icon = "icon_feed.png",
                Route = "exit",
                IsEnabled = true,
                Items = 
                { 
                    new ShellContent
                    {
                        Title = "Exit",
                        Content = GetMainPageInstance()
                    }
                }
            };

            MainShell.Items.Add(exitItem);
        }

        /// <summary>
        /// Returns a new MeetingsListPage on each call, so the Toolbox Talks and Exit entries never
        /// share a page instance.
        /// </summary>
        Page GetMainPageInstance()
        {
            return new MeetingsListPage();
        }
                
        /// <summary>
        /// Rebuilds the flyout only when the database holds at least one row. An empty table leaves
        /// the existing items, default menu included, in place.
        /// </summary>
        public async Task ReLoadMenuFromDB()
        {
            List<Models.MenuItem> menu = await _MenuItemDatabase.GetAllMenuItems();


            if (menu.Count > 0)
            {
                MainShell.Items.Clear();

                Page page = null;
                string title = "";
                string route = "";
                string icon = "";

                foreach (Models.MenuItem menuItem in menu)
                {
                    // A row shows when OnlineOnly is 0 or negative, or when the app is online. For
                    // example, OnlineOnly 1 with _IsOnline false skips the row.
                    if (menuItem.OnlineOnly <= 0 || this._IsOnline)
                    {
                        title = "";
                        route = "";
                        icon = "";

                        switch (menuItem.Action)
                        {
                            case "settings":
                                page = new SettingsPage();
                                title = menuItem.Title;
                                route = "settings";
                                icon = "icon_about.png";
                                break;
                            case "toolboxtalks":
                                page = GetMainPageInstance();
                                title = menuItem.Title;
                                route = "toolboxtalks";
                                icon = "icon_feed.png";
                                break;
                            case "employeetraining":
                                page = new TrainingTrackingPage();
                                title = menuItem.Title;
                                route = "employeetraining";
                                icon = "icon_feed.png";
                                break;
                            case "manageusers":
                                page = new ManageUsersPage();
                                title = menuItem.Title;
                                route = "manageusers";
                                icon = "icon_feed.png";
                                break;
                            case "docs":

                                // These keys go to the document provider along with the documents
                                // URL. AccountID is converted to text for the dictionary.
                                Dictionary<string, string> websiteKeys = new Dictionary<string, string>()
                                {
                                    {"accountId",  this._Variables.AccountID.ToString() },
                                    { "productId", Constants.SafetyDocsProductId },
                                    { "syskey", "YOUR_SYSKEY_HERE" }
                                };
                                var safetyDocItemProvider = new WebServiceSafetyDocItemProvider(RestService.SafetyDocsUrl, websiteKeys);

                                page = new SafetyDocsPage()
                                {
                                    SafetyDocProvider = safetyDocItemProvider,
                                    ShellTitleView = DevicesStyleGeneral.SharedInstance["HeaderTitleViewGrid"] as ContentView
                                };

                                // Unlike the other cases, this entry ignores the row's Title and
                                // always uses a fixed caption.
                                title = "Safety Docs";
                                route = "docs";
                                icon = "icon_feed.png";
                                break;
                            default:
                                // An unrecognised Action skips to the next row, so no flyout item
                                // is built from the previous iteration's page.
                                continue;
                        }

                        FlyoutItem flyoutItem = new FlyoutItem();
                        flyoutItem.Title = title;
                        flyoutItem.Icon = icon;

                        flyoutItem.Items.Add(new ShellContent()
                        {
                            Route = route,
                            Content = page
                        });
                        Items.Add(flyoutItem);
                    }
                }

                // The Exit section is appended after the rebuilt items, and only when an exit
                // command was supplied.
                SetupExitShellItem();
            }
        }

        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
            // Checked before the base handler and before the auth gate, so Exit works even when
            // Auth is 0.
            if (this._ExitCommand != null && string.Compare(args.Target.Location.OriginalString, "//exit", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                this._ExitCommand.Execute(null);
                return;
            }

            base.OnNavigating(args);

            // The target is trimmed and lowercased so the route literals below match regardless of
            // case or stray spaces.
            string target = args.Target.Location.OriginalString.Trim().ToLower();

            if (args.CanCancel)
            {
                // While Auth is 0, only the login, registration and login-assistance routes pass.
                // For example, Auth 0 with target "//toolboxtalks" is cancelled.
                if (this._Variables.Auth == 0 && target != "///login" && target != "///registration" && target != "///loginassistance")
                {
                    args.Cancel();
                }
                else if (_StartUpAuthChecked == 1 && target == "//loading")
                {
                    args.Cancel();
                }
            }
            else
            {
                // The first non-cancelable navigation to the loading route marks the startup check
                // as done.
                if (target == "//loading")
                {
                    _StartUpAuthChecked = 1;
                }
            }
        }

        #region observer implementations
        /// <summary>
        /// Starts true, so online-only rows appear until a provider reports otherwise.
        /// </summary>
        bool _IsOnline = true;
        public void OnCompleted()

        {
        }

        public void OnError(Exception error)
        {
        }

        /// <summary>
        /// A provider that supports offline use marks the app as offline. The menu is rebuilt only
        /// when Auth is 1, and because the method is async void the observable does not wait for
        /// the reload.
        /// </summary>
        public async void OnNext(IDataProvider value)
        {
            this._IsOnline = !value.SupportsOfflineUse;

            if (this._Variables.Auth == 1 )
            {
                await this.ReLoadMenuFromDB();
            }
        }
        #endregion
    }
}
