/*
 * Covers signing in and out. That includes password sign-in and its refusals, the emailed access
 * code for a new device, single sign-on, token renewal on restart, password reset, login
 * assistance, registration, sign-out, account deletion and the online/offline switch. Every test
 * starts the app, some already signed in, and reads the sign-in form's view model from the page
 * shown. Results are checked through the alerts shown, the shell menu, Preferences and
 * SecureStorage. LastMail takes the newest mail in the service's outbox and returns the first
 * capture group of a pattern, which is how emailed codes and passwords reach the tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SafetyTraining.Tests.AppStart;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SafetyTraining.Host;
using SafetyTraining.Services;
using SafetyTraining.ViewModels;
using SafetyTraining.Views;
using SafetyTraining.Views.Settings;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SafetyTraining.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// The five shell items of a fully entitled signed-in account, in menu order.
        /// </summary>
        static readonly string[] _FullMenu = { "Settings", "Toolbox Talks", "Training Tracking", "Manage Users", "Safety Docs" };

        /// <summary>The sign-in form's view model on the page shown (LoginPage, or the Settings page's Account tab).</summary>
        static LoginViewModel LoginForm() => PhonePlatform.Invoke(() => (LoginViewModel)Find<LoginContent>(AppStart.CurrentPage()).BindingContext);

        static List<string> Menu() => PhonePlatform.Invoke(() => Shell.Current.Items.Select(i => i.Title).ToList());

        /// <summary>
        /// Last throws on an empty outbox. A pattern that fails to match gives an empty string, not
        /// an exception.
        /// </summary>
        static async Task<string> LastMail(string pattern) => Regex.Match((await AppStart.Outbox()).Last["body"].ToString(), pattern).Groups[1].Value;

        static async Task<LoginViewModel> SignInForm()
        {
            Assert.True(await AppStart.ScreenIs<LoginPage>());
            return LoginForm();
        }

        /// <summary>
        /// Both fields are set in one Invoke before the command runs, so the command never sees
        /// only one of them changed.
        /// </summary>
        static Task Login(LoginViewModel form, string username, string password)
        {
            PhonePlatform.Invoke(() => { form.Username = username; form.Password = password; });
            return PhonePlatform.Run(() => form.LoginCommand.ExecuteAsync());
        }

        /// <summary>
        /// The Settings page hosts the same sign-in form on its Account tab, so LoginForm finds it
        /// there too.
        /// </summary>
        static async Task<LoginViewModel> SettingsAccountTab()
        {
            await PhonePlatform.Run(() => Shell.Current.GoToAsync("//settings"));
            Assert.True(await AppStart.ScreenIs<SettingsPage>());
            return LoginForm();
        }

        [Fact]
        public async Task PasswordSignInSavesTheUserAndLoadsTheMenu()
        {
            // Starting with a stored device id makes this a known device, so no access code is
            // asked for.
            AppStart.Start(("uuid", "PHONE-DANA-0001"));
            var form = await SignInForm();

            // Out of the service's reach the person is told so, not that the password is wrong, and the device id stays.
            AppStart.StopService();
            await Login(form, "dana", "Safety123!");
            Assert.True(await AppStart.AlertShown("Sorry, we were unable to communicate with the server."));
            Assert.Equal("PHONE-DANA-0001", Preferences.Get("uuid", ""));

            AppStart.StartService();
            await Login(form, "dana", "Safety123!");

            // A successful sign-in moves the app to the Toolbox Talks route.
            Assert.True(await PhonePlatform.WaitUntil(() => AppStart.Location() == "//toolboxtalks"));
            Assert.True(await AppStart.AlertShown("Your account has been authenticated."));
            Assert.Equal(_FullMenu, Menu());
            // The auth flag, account id, user id and login are all kept as plain preferences.
            Assert.Equal((1, 1001, 1, "dana"), (Preferences.Get("Auth", 0), Preferences.Get("AccountID", 0), Preferences.Get("TrainingUserid", 0), Preferences.Get("UsersLogin", "")));
            // The password goes into SecureStorage, and the plain PassCode preference stays empty.
            Assert.Equal(("Safety123!", ""), (await SecureStorage.GetAsync("PassCode"), Preferences.Get("PassCode", "")));
            await SettingsAccountTab();
            Assert.NotNull(PhonePlatform.Invoke(() => Find<Label>(AppStart.CurrentPage(), l => l.Text == "Logged in as: Dana Reyes")));
        }

        /// <summary>
        /// Each row gives the login, the password, the stored device id, the expected alert, and
        /// the device id and AccountID expected afterwards. A wrong password, a held account and an
        /// expired account each mask the device id as xxxxxx. The held and expired accounts also
        /// set AccountID to -1, while the wrong password leaves it 0. An empty username or a
        /// whitespace-only password is refused with the device id left as it was.
        /// </summary>
        [Theory]
        [InlineData("dana", "wrong", "PHONE-DANA-0001", "The username and password combination entered is invalid", "xxxxxx", 0)]
        [InlineData("holly", "Safety123!", "PHONE-HOLLY-0001", "Your account is on hold.", "xxxxxx", -1)]
        [InlineData("evan", "Safety123!", "PHONE-EVAN-0001", "Your account has expired.", "xxxxxx", -1)]
        [InlineData("", "Safety123!", "PHONE-DANA-0001", "Please enter your Email / Username", "PHONE-DANA-0001", 0)]
        [InlineData("dana", " ", "PHONE-DANA-0001", "Please enter your Password", "PHONE-DANA-0001", 0)]
        public async Task RefusedSignInStaysSignedOut(string username, string password, string uuid, string alert, string uuidAfter, int accountAfter)
        {
            AppStart.Start(("uuid", uuid));

            await Login(await SignInForm(), username, password);

            Assert.True(await AppStart.AlertShown(alert));
            // Auth must read 0 in every case, so no refused sign-in counts as signed in.
            Assert.Equal((0, uuidAfter, accountAfter), (Preferences.Get("Auth", 0), Preferences.Get("uuid", ""), Preferences.Get("AccountID", 0)));
            Assert.IsType<LoginPage>(AppStart.CurrentPage());
        }

        [Fact]
        public async Task NewDeviceSignsInWithTheEmailedAccessCode()
        {
            AppStart.Start();
            var form = await SignInForm();

            // With no device id stored, a right password is not enough. The form switches to
            // asking for the emailed access code.
            await Login(form, "sam", "Safety123!");
            Assert.True(await AppStart.AlertShown("An access code has been emailed to you."));
            Assert.True(form.IsAccessCodeShown);
            // The pattern takes the digits that follow "access code" in the mail body.
            var code = await LastMail(@"access code (\d+)");

            // A wrong code is refused, and the same form then accepts the emailed code through the
            // same LoginCommand.
            PhonePlatform.Invoke(() => form.AccessCode = "000000");
            await PhonePlatform.Run(() => form.LoginCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("The access code entered is invalid."));

            PhonePlatform.Invoke(() => form.AccessCode = code);
            await PhonePlatform.Run(() => form.LoginCommand.ExecuteAsync());
            Assert.True(await PhonePlatform.WaitUntil(() => AppStart.Location() == "//toolboxtalks"));
            Assert.Equal(1, Preferences.Get("Auth", 0));
        }

        [Fact]
        public async Task SsoSignsInTheDirectoryUserAndRefusesAnUnknownCode()
        {
            AppStart.Start();
            var form = await SignInForm();

            // A code the authority never issued, as a browser could bring back.
            var processCode = typeof(LoginViewModel).GetMethod("ProcessSsoCode", BindingFlags.NonPublic | BindingFlags.Instance);
            await PhonePlatform.Run(() => (Task)processCode.Invoke(form, new object[] { "UNKNOWN-CODE" }));
            Assert.True(await AppStart.AlertShown("Invalid Login"));
            Assert.Equal(0, Preferences.Get("Auth", 0));

            // The full single sign-on flow ends signed in as the directory user, with Auth set to
            // 1.
            await PhonePlatform.Run(() => form.SsoLoginCommand.ExecuteAsync());
            Assert.True(await PhonePlatform.WaitUntil(() => AppStart.Location() == "//toolboxtalks"));
            Assert.Equal(("sam", 1), (Preferences.Get("UsersLogin", ""), Preferences.Get("Auth", 0)));
            // The tokens sit in secure storage, not in the plain preferences.
            Assert.NotEqual("", await SecureStorage.GetAsync("RefreshToken"));
            Assert.Equal(("", ""), (Preferences.Get("RefreshToken", ""), Preferences.Get("AccessToken", "")));
        }

        [Fact]
        public async Task StartWithASavedRefreshTokenRenewsItAndChecksTheDevice()
        {
            AppStart.Start();
            var form = await SignInForm();
            await PhonePlatform.Run(() => form.SsoLoginCommand.ExecuteAsync());
            Assert.True(await PhonePlatform.WaitUntil(() => AppStart.Location() == "//toolboxtalks"));
            var saved = await SecureStorage.GetAsync("RefreshToken");

            // Starts the app again on the same device state, so the refresh token saved by the
            // first sign-on leads straight to the signed-in menu without the form.
            PhonePlatform.StartApp();

            Assert.True(await PhonePlatform.WaitUntil(() => AppStart.Location() == "//toolboxtalks" && Menu().Count == 5));
            // The ?? saved makes a missing token compare equal and fail. So the token must both
            // exist and differ from the one saved before.
            Assert.NotEqual(saved, await SecureStorage.GetAsync("RefreshToken") ?? saved);
            // The loading page is shown once per start, twice in all.
            Assert.Equal(2, PhonePlatform.Screens.Count(s => s.Contains("LoadingPage")));
        }

        [Fact]
        public async Task ResetPasswordMailsTheResetLink()
        {
            AppStart.Start();
            var form = await SignInForm();

            // With no username entered, reset is refused before any mail is sent.
            await PhonePlatform.Run(() => form.ResetPasswordCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("Please enter your email."));

            PhonePlatform.Invoke(() => form.Username = "holly.birch@birch.test");
            await PhonePlatform.Run(() => form.ResetPasswordCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("An email has been sent to you."));
            // The reset mail is addressed to the username given, so the username field doubles as
            // the email here.
            Assert.Contains(await AppStart.Outbox(), m => (string)m["to"] == "holly.birch@birch.test" && (string)m["subject"] == "Reset your password");
        }

        [Fact]
        public async Task LoginAssistanceMailsCredentialsAndDraftsASupportMail()
        {
            AppStart.Start();
            using (var http = new HttpClient())
            {
                // An account made and not yet verified.
                await http.PostAsync(AppStart.ServerUrl + "training.asmx/CreateTrainingAccount", new FormUrlEncodedContent(new Dictionary<string, string>
                    { ["jsonObj"] = "[{\"firstName\":\"Vera\",\"lastName\":\"Vance\",\"email\":\"vera@vance.test\"}]" }));
            }
            var form = await SignInForm();
            await PhonePlatform.Run(() => form.LoginAssistanceCommand.ExecuteAsync());
            Assert.True(await AppStart.ScreenIs<LoginAssistance>());
            var page = (LoginAssistance)AppStart.CurrentPage();
            void Tap(string text) => PhonePlatform.Invoke(() => ((IButtonController)Find<Button>(page, b => b.Text == text)).SendClicked());

            // The four emails cover empty, unknown, unverified and verified. Each expected alert
            // is also the assert's message, so a failure names its case.
            foreach (var (email, alert) in new[] { ("", "Please enter your email."), ("nobody@nowhere.test", "could not be found."),
                ("vera@vance.test", "A verification email has been sent."), ("dana.reyes@acme.test", "An email has been sent.") })
            {
                PhonePlatform.Invoke(() => page.FindByName<Entry>("EmailEntry").Text = email);
                Tap("Email My Credentials");
                Assert.True(await AppStart.AlertShown(alert), alert);
            }
            var mails = await AppStart.Outbox();
            Assert.Contains(mails, m => (string)m["to"] == "vera@vance.test" && (string)m["subject"] == "Verify your account");
            Assert.Contains(mails, m => (string)m["to"] == "dana.reyes@acme.test" && (string)m["subject"] == "Your login credentials");

            // Email Support opens a draft to the support address instead of sending anything.
            Tap("Email Support");
            Assert.True(await PhonePlatform.WaitUntil(() => Email.Drafts.Any(d => d.To.Contains("support@helpdesk.example"))));
            // The Close button's text has a space on each side, and Find needs it exactly.
            Tap(" Close ");
            Assert.True(await AppStart.ScreenIs<LoginPage>());
        }

        [Fact]
        public async Task RegistrationCreatesAnAccountThatCanSignIn()
        {
            AppStart.Start();
            var signIn = await SignInForm();
            await PhonePlatform.Run(() => signIn.CreateAccountCommand.ExecuteAsync());
            Assert.True(await AppStart.ScreenIs<RegistrationPage>());
            var form = PhonePlatform.Invoke(() => (RegistrationViewModel)AppStart.CurrentPage().BindingContext);
            PhonePlatform.Invoke(() =>
            {
                (form.FirstName, form.LastName, form.Email, form.ConfirmEmail) = ("Rita", "Lopez", "rita@lopez.test", "rita@lopez.tst");
                (form.Company, form.Address1, form.City, form.ZipCode) = ("Lopez Paving", "1 Main St", "Austin", "73301");
                form.SelectedState = form.States.First(s => s.Value == "TX");
            });
            var sent = (await AppStart.Outbox()).Count;

            await PhonePlatform.Run(() => form.RegisterCommand.ExecuteAsync());
            // Both problems are reported, the phone first and then the email mismatch. The outbox
            // count after shows that no account mail was sent.
            Assert.True(await AppStart.AlertShown("Please enter your phone number."));
            Assert.True(await AppStart.AlertShown("The confirmation email does not match."));
            Assert.Equal(sent, (await AppStart.Outbox()).Count);

            PhonePlatform.Invoke(() => (form.ConfirmEmail, form.PhoneNumber) = ("rita@lopez.test", "5550100"));
            await PhonePlatform.Run(() => form.RegisterCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("Your account has been created."));
            // The service emails a generated password, which is the only way the test learns it.
            var password = await LastMail(@"Password: (\S+)");

            await PhonePlatform.Run(() => form.CancelCommand.ExecuteAsync());
            signIn = await SignInForm();
            // A new account signs in on an unknown device, so it also has to pass the access-code
            // step.
            await Login(signIn, "rita@lopez.test", password);
            Assert.True(await AppStart.AlertShown("An access code has been emailed to you."));
            var code = await LastMail(@"access code (\d+)");
            PhonePlatform.Invoke(() => signIn.AccessCode = code);
            await PhonePlatform.Run(() => signIn.LoginCommand.ExecuteAsync());
            Assert.True(await PhonePlatform.WaitUntil(() => AppStart.Location() == "//toolboxtalks"));
            // A new account gets only three menu items, not the full five.
            Assert.Equal(new[] { "Settings", "Toolbox Talks", "Safety Docs" }, Menu());
        }

        [Fact]
        public async Task SignOutClearsTheUserAndShowsSignIn()
        {
            await AppStart.StartSignedIn();
            var account = await SettingsAccountTab();

            await PhonePlatform.Run(() => account.LogoutCommand.ExecuteAsync());

            Assert.True(await AppStart.AlertShown("You have been logged out"));
            Assert.True(await AppStart.ScreenIs<LoginPage>());
            // The defaults 1 and "?" differ from the expected values, so the asserted 0 and empty
            // login show the values were written on logout, not just missing. AccountID is set to
            // -1.
            Assert.Equal((0, "", -1), (Preferences.Get("Auth", 1), Preferences.Get("UsersLogin", "?"), Preferences.Get("AccountID", 0)));
            // The same form flips back from showing Logout to showing Login.
            Assert.True(account.IsLoginShown && !account.IsLogoutShown);
        }

        /// <summary>
        /// User id 1 gets the success message and 99 gets the failure message from the service.
        /// </summary>
        [Theory]
        [InlineData(1, "Account Deletion request has been sent successfully.")]
        [InlineData(99, "We had a problem deleting your account.")]
        public async Task DeleteAccountAsksThenShowsTheServiceAnswer(int trainingUserId, string alert)
        {
            await AppStart.StartSignedIn();
            var account = await SettingsAccountTab();
            // Set after sign-in, so it replaces the id the sign-in stored and the delete request
            // uses this one.
            Preferences.Set("TrainingUserid", trainingUserId);

            // Queues the answer for the confirm prompt before the command runs, so the command
            // finds it waiting.
            PhonePlatform.Answers.Enqueue("Delete");
            await PhonePlatform.Run(() => account.DeleteAccountCommand.ExecuteAsync());

            Assert.True(await AppStart.AlertShown("Are you sure you want to delete your Account?"));
            Assert.True(await AppStart.AlertShown(alert));
        }

        [Fact]
        public async Task WorkOfflineAsksThenSwapsToSqliteAndHidesOnlineOnlyItems()
        {
            await AppStart.StartSignedIn();
            var account = await SettingsAccountTab();
            var provider = Locator.Current.GetService<IDataProviderObservable>();

            // Queues a refusal for the confirm prompt, so the first switch to offline is
            // cancelled.
            PhonePlatform.Answers.Enqueue(false);
            PhonePlatform.Invoke(() => account.WorkOnline = false);
            Assert.True(await AppStart.AlertShown("Are you sure you want to switch to offline mode? -> Cancel"));
            // After the refusal the switch itself must turn back on, and the menu stays at five
            // items.
            Assert.True(await PhonePlatform.WaitUntil(() => account.WorkOnline));
            Assert.Equal(("online", _FullMenu.Length), (Preferences.Get("OnlineStatus", "online"), Menu().Count));

            // The second switch goes through: the menu shrinks to two, the data provider becomes
            // SqliteDatabase and OnlineStatus becomes "offline".
            PhonePlatform.Invoke(() => account.WorkOnline = false);
            Assert.True(await PhonePlatform.WaitUntil(() => Menu().Count == 2));
            Assert.IsType<SqliteDatabase>(provider.CurrentDataProvider);
            Assert.Equal("offline", Preferences.Get("OnlineStatus", ""));

            // The account form is taken again from a new navigation to Settings before switching
            // back.
            account = await SettingsAccountTab();
            PhonePlatform.Invoke(() => account.WorkOnline = true);
            // Back online, the full menu returns in order and RestService is again the current
            // data provider.
            Assert.True(await PhonePlatform.WaitUntil(() => Menu().SequenceEqual(_FullMenu)));
            Assert.IsType<RestService>(provider.CurrentDataProvider);
        }
    }
}
