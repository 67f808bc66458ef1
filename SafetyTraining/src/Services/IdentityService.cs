/*
 * Checks that the signed-in account is still valid on this device through the REST service's UUID
 * check, and can renew the OAuth tokens from the stored refresh token before checking again. A
 * refusal clears the stored Auth flag and alerts once; a failed request shows an offline alert.
 * Dependencies not passed in are resolved from the Splat locator.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SafetyTraining.Models;
using Splat;
using Quararel.Xamarin.Services;

namespace SafetyTraining.Services
{
    public class IdentityService : IIdentityService
    {
        private readonly IVariables _Variables;
        private readonly IRestService _RestService;
        private readonly IDialogService _DialogService;

        public IdentityService(
            IVariables variables = null,
            IRestService restService = null,
            IDialogService dialogService = null)
        {
            // Each null argument is resolved from Locator.Current, so calling with no arguments
            // uses the app-wide registrations.
            this._Variables = variables ?? Locator.Current.GetService<IVariables>();
            this._RestService = restService ?? Locator.Current.GetService<IRestService>();
            this._DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
        }

        public async Task<bool> VerifyLogin()
        {
            if (!(await this.VerifyUUID()))
            {
                return false;
            }

            return true;
        }

        public async Task<bool> VerifyAccessToken()
        {
            var body = new Dictionary<string, string>();
            body["grant_type"] = "refresh_token";
            body["client_id"] = "YOUR_CLIENT_ID";
            body["refresh_token"] = this._Variables.RefreshToken;
            // A form body for the refresh_token grant. Null here means the request threw, and the
            // method returns false without an alert.
            var authResultString = await this.TryToRefreshOAuthTokens(body);
            if (authResultString == null)
            {
                return false;
            }

            var authResult = JsonConvert.DeserializeObject<MicrosoftAuthResponse>(authResultString);
            // Both tokens are stored before the UUID check and stay stored even if that check then
            // fails.
            this._Variables.AccessToken = authResult.AccessToken;
            this._Variables.RefreshToken = authResult.RefreshToken;

            return await this.VerifyUUID();
        }

        private async Task<string> TryToRefreshOAuthTokens(Dictionary<string, string> parameters)
        {
            try
            {
                // Any exception becomes null rather than propagating to the caller.
                return await this._RestService.PostWebServiceAsync(Constants.OAuthTokenURL, parameters);
            }
            catch
            {
                return null;
            }
        }

        private async Task<bool> VerifyUUID()
        {
            try
            {
                if (!(await this.TryToVerifyUUIDInTheService()))
                {
                    //set to false here so we don't show multiple alerts if multiple REST calls are made at once
                    if (this._Variables.Auth == 1)
                    {
                        this._Variables.Auth = 0;
                        await this._DialogService.DisplayAlert("Alert", "Your account has been used on another device, please log back in to continue using this device.", "Ok");
                    }
                    // Auth ends at 0 whenever the service refuses the device, whether or not the
                    // alert was shown.
                    this._Variables.Auth = 0;
                    return false;
                }

                return true;
            }
            catch
            {
                // Reached when the service cannot be asked, e.g. the device is offline.
                await this._DialogService.DisplayAlert("Alert", "Unable to verify your account. Please ensure your device is online.", "OK");
                return false;
            }
        }

        private async Task<bool> TryToVerifyUUIDInTheService()
        {
            try
            {
                return await this._RestService.VerifyUUIDAsync();
            }
            catch
            {
                // A failed request is not a refused device; VerifyUUID shows the offline alert.
                throw;
            }
        }
    }
}
