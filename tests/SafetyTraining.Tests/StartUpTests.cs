using System.Linq;
using System.Threading.Tasks;
using SafetyTraining.Host;
using SafetyTraining.Views;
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
            Assert.Contains(PhonePlatform.Screens, s => s.Contains("LoadingPage"));
        }

        [Fact]
        public async Task SavedSignInLoadsSettingsAndTheAccountMenu()
        {
            await AppStart.StartSignedIn();

            var titles = PhonePlatform.Invoke(() => Shell.Current.Items.Select(i => i.Title).ToList());
            Assert.Equal(new[] { "Settings", "Toolbox Talks", "Training Tracking", "Manage Users", "Safety Docs" }, titles);
            Assert.DoesNotContain("Exit", titles);
            Assert.Equal("Y", Xamarin.Essentials.Preferences.Get("CanStartNewTrainings", "N"));
        }

        [Fact]
        public async Task RefusedDeviceGoesBackToSignIn()
        {
            AppStart.Start(("Auth", 1), ("UsersLogin", "dana"), ("uuid", "ANOTHER-PHONE"));

            Assert.True(await AppStart.ScreenIs<LoginPage>());
        }
    }
}
