/*
 * Tests drive app startup through the AppStart and PhonePlatform helpers and check which screen
 * ends up showing, the Shell menu, alerts and stored Xamarin.Essentials preferences. Each test
 * starts from a different stored state: none, a saved sign-in, or a sign-in on a device the
 * service refuses. Later starts inside the same test reuse the preferences and stored menu left by
 * the first start.
 */
using System.Linq;
using System.Threading.Tasks;
using SafetyTraining.Host;
using SafetyTraining.Services;
using SafetyTraining.Views;
using Splat;
using Xamarin.Forms;
using Xunit;

namespace SafetyTraining.Tests
{
    public class StartUpTests
    {
        [Fact]
        public async Task FreshInstallShowsLoadingThenSignIn()
        {
            AppStart.Start();

            Assert.True(await AppStart.ScreenIs<LoginPage>());
            // Screens are matched by substring, so any recorded name containing LoadingPage
            // passes.
            Assert.Contains(PhonePlatform.Screens, s => s.Contains("LoadingPage"));
        }

        [Fact]
        public async Task SavedSignInLoadsSettingsAndTheAccountMenu()
        {
            await AppStart.StartSignedIn();

            var titles = PhonePlatform.Invoke(() => Shell.Current.Items.Select(i => i.Title).ToList());
            // Assert.Equal compares sequences element by element, so all five titles must appear
            // in exactly this order.
            Assert.Equal(new[] { "Settings", "Toolbox Talks", "Training Tracking", "Manage Users", "Safety Docs" }, titles);
            Assert.DoesNotContain("Exit", titles);
            // The default "N" makes this fail if the flag was never stored.
            Assert.Equal("Y", Xamarin.Essentials.Preferences.Get("CanStartNewTrainings", "N"));

            // The next start's menu request is refused (the service no longer knows the trainer): the stored menu stays.
            Xamarin.Essentials.Preferences.Set("TrainingUserid", 99);
            PhonePlatform.StartApp();
            Assert.True(await AppStart.AlertShown("Sorry, we were unable to communicate with the server."));
            // A count of five here shows the Shell menu from the first start survived the refused
            // request.
            Assert.True(await PhonePlatform.WaitUntil(() => AppStart.Location() == "//toolboxtalks" && Shell.Current.Items.Count == 5));
            Assert.Equal(5, (await Locator.Current.GetService<IMenuItemDatabase>().GetAllMenuItems()).Count);
        }

        [Fact]
        public async Task RefusedDeviceGoesBackToSignIn()
        {
            AppStart.Start(("Auth", 1), ("UsersLogin", "dana"), ("uuid", "ANOTHER-PHONE"));

            Assert.True(await AppStart.ScreenIs<LoginPage>());
            // The default of 1 means this passes only if Auth was actually written back as 0.
            Assert.Equal(0, Xamarin.Essentials.Preferences.Get("Auth", 1));

            // A service out of reach is not a refused device: the person is asked to get online and stays signed in.
            Xamarin.Essentials.Preferences.Set("Auth", 1);
            Xamarin.Essentials.Preferences.Set("uuid", "PHONE-DANA-0001");
            AppStart.StopService();
            PhonePlatform.StartApp();
            Assert.True(await AppStart.AlertShown("Unable to verify your account. Please ensure your device is online."));
            // The default is 0 here, so passing proves the stored 1 was kept.
            Assert.Equal(1, Xamarin.Essentials.Preferences.Get("Auth", 0));
        }
    }
}
