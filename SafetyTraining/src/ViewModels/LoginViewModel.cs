/*
 * Drives the login screen: it validates the form, signs in with username, password and an optional
 * access code or through an OAuth web sign-in, and turns the server's reply into stored session
 * values in Variables. Both sign-in paths end in ProcessUserAfterLogin, which reads the returned
 * UserId as a status. Known status strings show an alert and stop, and anything else is a
 * successful login that fills Variables, swaps the login and logout panels and reloads the shell
 * menu. Every REST call goes through a Try wrapper that turns exceptions into null, empty or
 * false, so callers branch on those values instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SafetyTraining.Models;
using SafetyTraining.Services;

using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

using Splat;

using Xamarin.Forms;
using Newtonsoft.Json;

using Quararel.Xamarin.Services;

using System.Runtime.CompilerServices;

namespace SafetyTraining.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly IRestService _RestService;
        private readonly IDialogService _DialogService;

        private string _Username;
        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                this.SetProperty(ref this._Username, value);
            }
        }

        private string _Password;
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                this.SetProperty(ref this._Password, value);
            }
        }

        private bool _IsLoginShown;
        public bool IsLoginShown
        {
            get
            {
                return this._IsLoginShown;
            }
            set
            {
                this.SetProperty(ref this._IsLoginShown, value);
            }
        }

        private string _AccessCode;
        public string AccessCode
        {
            get
            {
                return _AccessCode;
            }
            set
            {
                this.SetProperty(ref this._AccessCode, value);
            }
        }

        /// <summary>
        /// Turned on only by ProcessUserAfterLogin when the server asks for an access code, and
        /// never turned off in this class. While it is true, IsLoginFormValid also requires
        /// AccessCode.
        /// </summary>
        private bool _IsAccessCodeShown;
        public bool IsAccessCodeShown
        {
            get
            {
                return this._IsAccessCodeShown;
            }
            set
            {
                this.SetProperty(ref this._IsAccessCodeShown, value);
            }
        }

        private bool _WorkOnline;
        /// <summary>
        /// Starts from Variables.OnlineStatus, where only the exact string "online" counts as true.
        /// A change reported by SetProperty reaches SetOnlineStatus through the OnPropertyChanged
        /// override.
        /// </summary>
        public bool WorkOnline
        {
            get
            {
                return _WorkOnline;
            }
            set
            {
                this.SetProperty(ref this._WorkOnline, value);
            }
        }

        private bool _IsLogoutShown;
        public bool IsLogoutShown
        {
            get
            {
                return this._IsLogoutShown;
            }
            set
            {
                this.SetProperty(ref this._IsLogoutShown, value);
            }
        }

        private string _LoggedInAsName;
        public string LoggedInAsName
        {
            get
            {
                return this._LoggedInAsName;
            }
            set
            {
                this.SetProperty(ref this._LoggedInAsName, value);
            }
        }

        public string AppVersion { get { return SafetyTraining.Variables.AppVersion; } }

        public IAsyncCommand LoginCommand { get; }
        public IAsyncCommand LoginAssistanceCommand { get; }
        public IAsyncCommand CreateAccountCommand { get; }
        public IAsyncCommand SsoLoginCommand { get; }
        public IAsyncCommand ResetPasswordCommand { get; }

        public IAsyncCommand LogoutCommand { get; }

        public IAsyncCommand DeleteAccountCommand { get; }

        public LoginViewModel(IRoutingService routing, IVariables variables, IRestService restService, IDialogService dialogService)
            : base(routing, variables)
        {
            _RestService = restService ?? Locator.Current.GetService<IRestService>();
            _DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

            this.LoginCommand = new AsyncCommand(this.Login);
            this.LoginAssistanceCommand = new AsyncCommand(this.LoginAssistance);
            this.CreateAccountCommand = new AsyncCommand(this.CreateAccount);
            this.SsoLoginCommand = new AsyncCommand(this.SsoLogin);
            this.ResetPasswordCommand = new AsyncCommand(this.ResetPassword);

            this.LogoutCommand = new AsyncCommand(this.Logout);
            // The wrapped method always yields null, so its outcome is reported only through
            // alerts.
            this.DeleteAccountCommand = new AsyncCommand(this.TryDeleteAccountOnRestService);

            this.LoggedInAsName = this.Variables.UsersFullName;
            // Auth 0 means logged out, and any other value shows the logout panel instead of the
            // login form, so exactly one of the two starts visible.
            this.IsLoginShown = this.Variables.Auth == 0;
            this.IsLogoutShown = this.Variables.Auth != 0;

            this.WorkOnline = this.Variables.OnlineStatus == "online";
        }

        public LoginViewModel() : this(null, null, null, null) { }

        /// <summary>
        /// Does not call the base OnBackButton, so whatever that handler does is skipped on this
        /// page.
        /// </summary>
        protected override Task OnBackButton(object source)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Must stay async void to match the base signature. The base notification runs first, and
        /// only a WorkOnline change goes on to SetOnlineStatus.
        /// </summary>
        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == nameof(WorkOnline))
            {
                await this.SetOnlineStatus();
            }
        }

        /*
         * OTHER METHODS
         */

        private async Task SetOnlineStatus()
        {
            // Only the switch to offline asks for confirmation. On Cancel, WorkOnline is set back
            // to true; that change comes back through OnPropertyChanged, which stores "online" and
            // calls SetupDataProvider, and the return keeps this call from storing "offline".
            if(!this.WorkOnline)
            {
                if(!await this._DialogService.DisplayYesNoAlert("Go Offline?", "Are you sure you want to switch to offline mode?", "Go Offline", "Cancel"))
                {
                    this.WorkOnline = true;
                    return;
                }
            }

            // The status is written before SetupDataProvider is called.
            this.Variables.OnlineStatus = (this.WorkOnline) ? "online" : "offline";

            App.SetupDataProvider();
        }

        private async Task Login()
        {
            if(!await this.IsLoginFormValid())
            {
                return;
            }

            TrainingUser user = await this.TryUserLoginOnRestService();
            // Null means the request failed, not that the credentials are wrong.
            if(user == null)
            {
                await this._DialogService.DisplayAlert("Error", "Sorry, we were unable to communicate with the server. Please try again later.", "OK");
                return;
            }
            await this.ProcessUserAfterLogin(user);
        }

        /// <summary>
        /// Fields are checked in order and the first empty or whitespace one gets its own alert.
        /// For example, an empty Username with a filled Password reports only the username prompt.
        /// The access code is required only once IsAccessCodeShown is on.
        /// </summary>
        private async Task<bool> IsLoginFormValid()
        {
            if(string.IsNullOrWhiteSpace(this.Username))
            {
                await this._DialogService.DisplayAlert("Please enter your Email / Username", string.Empty, "OK");
                return false;
            }
            else if(string.IsNullOrWhiteSpace(this.Password))
            {
                await this._DialogService.DisplayAlert("Please enter your Password", string.Empty, "OK");
                return false;
            }
            else if(this.IsAccessCodeShown && string.IsNullOrWhiteSpace(this.AccessCode))
            {
                await this._DialogService.DisplayAlert("Please enter the Access Code from your email", string.Empty, "OK");
                return false;
            }

            return true;
        }

        private async Task ProcessUserAfterLogin(TrainingUser user)
        {
            // Failures come back as status strings in UserId and are checked before any id is
            // parsed. A wrong password resets only UUID and keeps every other session value.
            if(user == null || user.UserId == "Invalid")
            {
                this.Variables.UUID = "xxxxxx";
                await this._DialogService.DisplayAlert("Invalid", "The username and password combination entered is invalid", "OK");

                return;
            }
            else if(user.UserId == "Invalid UUID" || user.UserId == "New Device")
            {
                // A new or unknown device gets the access code field. The UUID from the reply is
                // kept by device type, TabletUUID on tablets, for the next attempt, which must now
                // include the emailed code.
                this.IsAccessCodeShown = true;
                this.Variables.UUID = (this.Variables.IsTablet()) ? user.TabletUUID : user.UUID;

                await this._DialogService.DisplayAlert("Access Code Required", "An access code has been emailed to you. Please use it to log in.", "OK");

                return;
            }
            else if(user.UserId == "Invalid Access Code")
            {
                await this._DialogService.DisplayAlert("Invalid Access Code", "The access code entered is invalid. Please try again.", "OK");

                return;
            }
            else if (user.UserId == "Account On Hold")
            {
                // On-hold and expired accounts clear the session values, so Auth becomes 0 and the
                // app counts as logged out.
                this.SetVariablesAfterLogout();

                await this._DialogService.DisplayAlert("Account On Hold", "Your account is on hold.", "OK");

                return;
            }
            else if (user.UserId == "Expired")
            {
                this.SetVariablesAfterLogout();

                await this._DialogService.DisplayAlert("Expired Account", "Your account has expired. Please contact Contoso to subscribe:\r\n\r\n (555) 010-0100 ext. 1\r\n\r\nsales@contoso.example", "OK");

                return;
            }

            // Any UserId not matched above counts as a successful login.
            this.SetVariablesAfterLogin(user);

            await this._DialogService.DisplayAlert("Login Success", "Your account has been authenticated.", "OK");

            // Read back from Variables so it shows the full name SetVariablesAfterLogin just
            // built.
            this.LoggedInAsName = this.Variables.UsersFullName;
            this.IsLogoutShown = true;
            this.IsLoginShown = false;
            // The menu is fetched last, after Auth and the ids are stored.
            await (Shell.Current as AppShell).GetMenuHttp();
        }

        private void SetVariablesAfterLogin(TrainingUser user)
        {
            this.Variables.Auth = 1;
            // AccountId and TrainingUserId arrive as strings and must be numeric, because
            // int.Parse throws FormatException otherwise and nothing in this method catches it.
            this.Variables.AccountID = int.Parse(user.AccountId);
            this.Variables.TrainingUserId = int.Parse(user.TrainingUserId);
            this.Variables.UUID = (this.Variables.IsTablet()) ? user.TabletUUID : user.UUID;
            // This comparison must run before UsersLogin is overwritten below. When a different
            // user signs in, the three CC addresses are cleared so the previous user's addresses
            // are not kept, while the same user signing in again keeps them.
            if (this.Variables.UsersLogin != user.Username)
            {
                this.Variables.EmailCC1 = string.Empty;
                this.Variables.EmailCC2 = string.Empty;
                this.Variables.EmailCC3 = string.Empty;
            }
            // UsersLogin together with Auth = 1 is what LoadingViewModel checks on the next start
            // to verify this login again.
            this.Variables.UsersLogin = user.Username;
            this.Variables.PassCode = user.Password;
            this.Variables.UsersEmail = user.Email;
            // A null first or last name becomes empty in the concatenation, leaving a single space
            // between the parts.
            this.Variables.UsersFullName = user.FirstName + " " + user.LastName;
            this.Variables.CanStartNewTrainings = user.CanStartNewTrainings;
        }

        /// <summary>
        /// Gives Auth 0, AccountID -1 and TrainingUserId 0, and empties the login, pass code, email
        /// and name. The CC addresses and CanStartNewTrainings are not touched.
        /// </summary>
        private void SetVariablesAfterLogout()
        {
            this.Variables.Auth = 0;
            this.Variables.AccountID = -1;
            this.Variables.TrainingUserId = 0;
            this.Variables.UUID = "xxxxxx";
            this.Variables.UsersLogin = string.Empty;
            this.Variables.PassCode = string.Empty;
            this.Variables.UsersEmail = string.Empty;
            this.Variables.UsersFullName = string.Empty;
        }

        private Task LoginAssistance()
        {
            return this.Routing.NavigateTo("///loginassistance");
        }

        private Task CreateAccount()
        {
            return this.Routing.NavigateTo("///registration");
        }

        private async Task SsoLogin()
        {
            // Only TaskCanceledException is caught, so a cancelled web sign-in ends quietly with
            // no alert, while any other exception leaves this method.
            try
            {
                // The authorize request asks for a code returned in the query string. Its
                // redirect_uri equals callbackUrl, which is the address WebAuthenticator waits for
                // to end the browser step.
                var authUrl = new Uri(Constants.OAuthLoginURL + "?client_id=YOUR_CLIENT_ID&response_type=code&redirect_uri=safetytraining://auth&scope=openid&state=12345&response_mode=query");
                var callbackUrl = new Uri("safetytraining://auth");
                string code = null;

                WebAuthenticatorResult authResult = await WebAuthenticator.AuthenticateAsync(authUrl, callbackUrl);
                // No code comes back when the user declines; ProcessSsoCode then reports an invalid login.
                authResult?.Properties.TryGetValue("code", out code);

                await this.ProcessSsoCode(code);
            }
            catch (TaskCanceledException)
            {

            }
        }

        private async Task ProcessSsoCode(string code)
        {
            // The token request repeats the same client_id and redirect_uri as the authorize
            // request, because an OAuth code is only exchanged with a matching redirect_uri. A
            // null code is still sent, and that failure surfaces as a missing id token below.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("grant_type", "authorization_code");
            parameters.Add("client_id", "YOUR_CLIENT_ID");
            parameters.Add("code", code);
            parameters.Add("redirect_uri", "safetytraining://auth");

            string microsoftResponse = await this.TryToPostWebServiceOAuthTokenInRestService(parameters);
            // An empty or whitespace reply, including the empty string from a failed request,
            // leaves the response null, and the check below shows Invalid Login.
            MicrosoftAuthResponse microsoftAuthResponse = string.IsNullOrWhiteSpace(microsoftResponse) ? null : JsonConvert.DeserializeObject<MicrosoftAuthResponse>(microsoftResponse);

            if(microsoftAuthResponse?.IdToken == null)
            {
                await this._DialogService.DisplayAlert("Alert", "Invalid Login", "OK");
                return;
            }

            // An ID token has three dot-separated parts. Index 1, the payload, is what the server
            // lookup receives. A token without a dot makes that lookup throw inside its catch and
            // return null.
            string[] idTokenParts = microsoftAuthResponse.IdToken.Split('.');

            // Both tokens are stored before the server lookup, so they stay set even if the lookup
            // fails, and LoadingViewModel checks RefreshToken first on the next start.
            this.Variables.AccessToken = microsoftAuthResponse.AccessToken;
            this.Variables.RefreshToken = microsoftAuthResponse.RefreshToken;

            TrainingUser user = await this.TryToProcessLoginTokenInRestService(idTokenParts);

            if(string.IsNullOrWhiteSpace(microsoftResponse) || user == null)
            {
                await this._DialogService.DisplayAlert("Alert", "Invalid Login", "OK");
                return;
            }

            // From here, SSO shares the same status handling as the password login.
            await this.ProcessUserAfterLogin(user);
        }

        private async Task ResetPassword()
        {
            // Username doubles as the email address that the reset is sent to.
            if(string.IsNullOrWhiteSpace(this.Username))
            {
                await this._DialogService.DisplayAlert("Notification", "Please enter your email.", "OK");
                return;
            }

            if(!await this.TryToResetPasswordInRestService())
            {
                await this._DialogService.DisplayAlert("Error", "We are sorry. We had a problem sending the reset email. Please try again later.", "OK");
                return;
            }
            await this._DialogService.DisplayAlert("Notification", "An email has been sent to you. Please use the link provided in the email to reset your password.", "OK");
        }

        private async Task Logout()
        {
            // Session values are cleared before the alert and the navigation, so the login route
            // is reached already logged out.
            this.SetVariablesAfterLogout();

            this.LoggedInAsName = string.Empty;
            this.IsLogoutShown = false;
            this.IsLoginShown = true;


            await this._DialogService.DisplayAlert("Notification", "You have been logged out", "OK");

            await this.Routing.NavigateTo("///login");
        }

        private async Task<TrainingUser> TryUserLoginOnRestService()
        {
            try
            {
                // AccessCode is still null here when the access code field was never shown or
                // filled.
                return await this._RestService.UserLogin(this.Username, this.Password, this.AccessCode);
            }
            catch
            {
                return null;
            }
        }

        private async Task<string> TryDeleteAccountOnRestService()
        {
            try
            {
                // Nothing is sent unless the user picks Delete, and Cancel returns without any
                // alert.
                if(await this._DialogService.DisplayYesNoAlert("Are you sure you want to delete your Account?", "Your records and personal info will be deleted in 2-3 business days. You will recieve email confirmation when completed." + Environment.NewLine + Environment.NewLine + "If you are signed up through Apple Pay, you will need to cancel your subscription in your device settings." + Environment.NewLine + Environment.NewLine + "You are only deleting your account info for the Safety Training App. If you have accounts with other Contoso modules, you will need to delete them individually.", "Delete", "Cancel"))
                {
                    string response = await this._RestService.DeleteAccount(this.Variables.TrainingUserId);

                    // Success is the JSON-quoted string "Success": leading carriage returns and
                    // line feeds are trimmed and the rest must match exactly. For example, a
                    // newline followed by "Success" in quotes passes, while the bare word Success,
                    // a trailing newline or a null reply falls to the error alert.
                    if(response?.TrimStart('\r', '\n') == "\"Success\"")
                    {
                        await this._DialogService.DisplayAlert("Notification", "Account Deletion request has been sent successfully.", "Ok");
                    }
                    else
                    {
                        await this._DialogService.DisplayAlert("Error", "We are sorry. We had a problem deleting your account. Please try again later.", "Ok");
                    }
                }
            }
            catch
            {
                await this._DialogService.DisplayAlert("Error", "We are sorry. We had a problem deleting your account. Please try again later.", "Ok");
            }

            // Always null, whether the deletion succeeded, failed or was cancelled.
            return null;
        }

        private async Task<TrainingUser> TryToProcessLoginTokenInRestService(string[] idTokenParts)
        {
            try
            {
                // Throws IndexOutOfRangeException for a token with fewer than two parts, which the
                // catch turns into null.
                return await this._RestService.ProcessLoginTokenAsync(idTokenParts[1]);
            }
            catch
            {
                return null;
            }
        }

        private async Task<string> TryToPostWebServiceOAuthTokenInRestService(Dictionary<string, string> parameters)
        {
            try
            {
                return await this._RestService.PostWebServiceAsync(Constants.OAuthTokenURL, parameters);
            }
            catch
            {
                // An empty string on failure takes the same Invalid Login path in ProcessSsoCode
                // as an empty reply.
                return string.Empty;
            }
        }

        private async Task<bool> TryToResetPasswordInRestService()
        {
            try
            {
                await this._RestService.ResetPassword(this.Username);
                // True means only that the call completed without throwing, since the reply is not
                // examined.
                return true;
            }
            catch
            {
                return false;
            }
        }

        // END
    }
}
