/*
 * Decides where the app goes at startup from the stored session: a saved refresh token is checked
 * with VerifyAccessToken, otherwise a saved login with Auth equal to 1 is checked with
 * VerifyLogin, and with neither the user is sent to the login route. A failed check also goes to
 * login, and a passing one loads user settings and then the menu through the current AppShell.
 */
using SafetyTraining.Services;
using Splat;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace SafetyTraining.ViewModels
{
    class LoadingViewModel : BaseViewModel
    {
        private readonly IIdentityService _IdentityService;

        public LoadingViewModel(IRoutingService navigationService = null, IVariables variables = null, IIdentityService identityService = null) : base(navigationService, variables)
        {
            this._IdentityService = identityService ?? Locator.Current.GetService<IIdentityService>();
        }

        public LoadingViewModel() : this(null, null) { }

        protected override async Task OnPageAppearing()
        {
            // The refresh token wins over a stored login when both are present.
            if (!string.IsNullOrWhiteSpace(this.Variables.RefreshToken))
            {
                bool authenticated = await this._IdentityService.VerifyAccessToken();
                await CheckIfAuthenticated(this.Routing, authenticated);
            }
            else if (!string.IsNullOrWhiteSpace(this.Variables.UsersLogin) && this.Variables.Auth == 1)
            {
                bool authenticated = await this._IdentityService.VerifyLogin();
                await CheckIfAuthenticated(this.Routing, authenticated);
            }
            else
            {
                await this.Routing.NavigateTo("///login");
            }
        }

        private async static Task CheckIfAuthenticated(IRoutingService routing, bool authenticated)
        {
            if (!authenticated)
            {
                await routing.NavigateTo("///login");
            }
            else
            {
                // The two requests run one after the other, settings first, and no navigation
                // happens here on success.
                await (Shell.Current as AppShell).GetUserSettingsHttp();
                await (Shell.Current as AppShell).GetMenuHttp();
            }
        }
    }
}
