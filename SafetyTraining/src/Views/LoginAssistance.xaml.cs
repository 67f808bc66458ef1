/*
 * Helps a user who cannot log in. The entered email is posted to a login-help endpoint, and the
 * server's JSON string reply decides which of three alerts is shown. A second button opens the
 * device mail composer with a draft addressed to support. Dismissing hands the login route to the
 * routing service. That service is resolved once in the constructor from the Splat locator and is
 * used only by the dismiss handler.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Splat;
using SafetyTraining.Services;
using SafetyTraining.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafetyTraining.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginAssistance : ContentPage
    {
        private readonly IRoutingService _Routing;
        public LoginAssistance()
        {
            // Runs first so that EmailEntry and the other XAML-named controls exist before any
            // handler can use them.
            InitializeComponent();
            _Routing = Locator.Current.GetService<IRoutingService>();
        }

        private async void OnDismissButtonClicked(object sender,
                                              System.EventArgs args)
        {
            await _Routing.NavigateTo("///login");
        }

        private async void OnEmailMyCredentialsClicked(object sender, System.EventArgs e)
        {
            // Whitespace-only input counts as empty, so it stops here without any network call.
            if (string.IsNullOrWhiteSpace(EmailEntry.Text))
            {
                await Application.Current.MainPage.DisplayAlert("Notification", "Please enter your email.", "OK");
                return;

            }
            else
            {
                var rest = new RestService();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("email", EmailEntry.Text);
                // Sends one parameter, "email", holding the text exactly as typed, untrimmed.
                var result = await rest.PostWebServiceAsync(RestService.LoginHelpUrl, parameters);

                // An empty or whitespace reply is treated as a communication failure rather than
                // as a server answer.
                if (string.IsNullOrWhiteSpace(result))
                {
                    await Application.Current.MainPage.DisplayAlert("Notification", "Cannot communicate with the server. Please ensure your device is online.", "OK");
                    return;
                }

                // The body is read as a JSON string literal, so a reply of "error" in quotes
                // becomes the bare word error.
                var sentMessage = JsonConvert.DeserializeObject<string>(result);
                // Every "/g" substring is removed before the exact, case-sensitive comparisons
                // below.
                sentMessage = sentMessage.Replace("/g", "");
                if (sentMessage == "Success-Verification")
                {
                    await Application.Current.MainPage.DisplayAlert("Notification", "A verification email has been sent. Please verify your account to login.", "OK");
                    // The entry is cleared after both kinds of sent email but kept when the
                    // address was not found, so the user can correct it.
                    EmailEntry.Text = "";
                    return;
                }
                else if (sentMessage == "error")
                {
                    await Application.Current.MainPage.DisplayAlert("Notification", "That email address could not be found.", "OK");
                    return;
                }
                else
                {
                    // Any reply other than the two recognised strings is reported as a sent email.
                    await Application.Current.MainPage.DisplayAlert("Notification", "An email has been sent.", "OK");
                    EmailEntry.Text = "";
                    return;
                }
            }
        }

        private async void OnEmailSupportClicked(object sender, EventArgs e)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = "Forms App Login Assistance",
                    Body = "",
                    To = new List<string> { "support@helpdesk.example" }
                };

                // Composing opens the device's mail app with a draft; failures, including an
                // unsupported device, are caught and told, so the async void handler cannot crash the app.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                await Application.Current.MainPage.DisplayAlert(string.Empty, "You will need to setup an email account in order to send Safety Training an email.", "OK");
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(string.Empty, "You will need to setup an email account in order to send Safety Training an email.", "OK");
            }
        }
    }
}
