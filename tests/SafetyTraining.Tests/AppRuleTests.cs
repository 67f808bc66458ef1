using System.Threading.Tasks;
using Newtonsoft.Json;
using SafetyTraining.Converters;
using SafetyTraining.Host;
using SafetyTraining.Models;
using SafetyTraining.Services;
using SafetyTraining.ViewModels;
using Splat;
using Xamarin.Forms;
using Xunit;

namespace SafetyTraining.Tests
{
    public class AppRuleTests
    {
        [Theory]
        [InlineData("O", "White")]
        [InlineData("S", "Yellow")]
        [InlineData("C", "Green")]
        [InlineData("D", "Default")]
        public void StatusLetterGivesItsColour(string status, string colour) =>
            Assert.Equal(new ColorTypeConverter().ConvertFromInvariantString(colour),
                new StatusLetterColorConverter().Convert(status, typeof(Color), null, null));

        [Theory]
        [InlineData("{\"s\":1}", 1)]
        [InlineData("{\"s\":\"1\"}", 1)]
        [InlineData("{\"s\":null}", 0)]
        public void SelectedFlagReadsFromNumberOrString(string json, int selected) =>
            Assert.Equal(selected, JsonConvert.DeserializeObject<EventUser>(json).Selected);

        [Theory]
        [InlineData(null, typeof(RestService))]
        [InlineData("offline", typeof(SqliteDatabase))]
        public void StartPicksTheDataProviderByOnlineStatus(string onlineStatus, System.Type provider)
        {
            if (onlineStatus == null) AppStart.Start();
            else AppStart.Start(("OnlineStatus", onlineStatus));

            Assert.IsType(provider, Locator.Current.GetService<IDataProviderObservable>().CurrentDataProvider);
        }

        [Fact]
        public void StartLoadsTheGeneralStylesForThisPhone()
        {
            AppStart.Start();

            Assert.True(PhonePlatform.Invoke(() => Application.Current.Resources.TryGetValue("Btn_Green_Submit", out var style)
                && style == DevicesStyleGeneral.SharedInstance["Btn_Green_Submit"]));
        }

        [Theory]
        [InlineData(nameof(RegistrationViewModel.FirstName), " ", "Please enter your first name.")]
        [InlineData(nameof(RegistrationViewModel.Email), "dana@acme", "Please enter a valid email.")]
        [InlineData(nameof(RegistrationViewModel.ConfirmEmail), "dan@acme.com", "The confirmation email does not match.")]
        public async Task RegistrationRefusesAnIncompleteForm(string field, string value, string message)
        {
            AppStart.Start();
            await PhonePlatform.Run(() =>
            {
                var form = new RegistrationViewModel
                {
                    FirstName = "Dana", LastName = "Reyes", Email = "dana@acme.com", ConfirmEmail = "dana@acme.com",
                    Company = "Acme", Address1 = "1 Main St", City = "Austin", ZipCode = "78701", PhoneNumber = "5125550100"
                };
                form.SelectedState = form.States[0];
                typeof(RegistrationViewModel).GetProperty(field).SetValue(form, value);
                return form.RegisterCommand.ExecuteAsync();
            });

            Assert.True(await AppStart.AlertShown("Missing Information | " + message));
        }
    }
}
