/*
 * Checks rules of the app itself: the status letter colours, how EventUser reads its Selected flag
 * from JSON, what a fresh start sets up, the small-device test and one registration refusal. The
 * converter and JSON cases need no running app. The start and registration tests go through
 * AppStart.Start, which starts the training service and installs the app afresh with no saved
 * preferences. They then read the app's state on its main thread through PhonePlatform.Invoke, Run
 * and WaitUntil.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Quararel.Xamarin.Models;
using SafetyTraining.Converters;
using SafetyTraining.Host;
using SafetyTraining.Models;
using SafetyTraining.Services;
using SafetyTraining.ViewModels;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SafetyTraining.Tests
{
    public class AppRuleTests
    {
        /// <summary>
        /// Each expected colour is parsed from its name by Xamarin.Forms' own ColorTypeConverter,
        /// so "D" must give exactly Color.Default, not a look-alike colour.
        /// </summary>
        [Theory]
        [InlineData("O", "White")]
        [InlineData("S", "Yellow")]
        [InlineData("C", "Green")]
        [InlineData("D", "Default")]
        public void StatusLetterGivesItsColour(string status, string colour) =>
            Assert.Equal(new ColorTypeConverter().ConvertFromInvariantString(colour),
                new StatusLetterColorConverter().Convert(status, typeof(Color), null, null));

        /// <summary>
        /// A 1 stored as a number or as the string "1" both read as 1, and a JSON null reads as 0
        /// instead of failing the parse.
        /// </summary>
        [Theory]
        [InlineData("{\"s\":1}", 1)]
        [InlineData("{\"s\":\"1\"}", 1)]
        [InlineData("{\"s\":null}", 0)]
        public void SelectedFlagReadsFromNumberOrString(string json, int selected) =>
            Assert.Equal(selected, JsonConvert.DeserializeObject<EventUser>(json).Selected);

        [Fact]
        public void FreshStartWorksOnlineWithTheGeneralStylesOfThisPhone()
        {
            AppStart.Start();

            Assert.IsType<RestService>(Locator.Current.GetService<IDataProviderObservable>().CurrentDataProvider);
            // style is typed as object here, so == compares references: the resource must be the
            // very Style that DevicesStyleGeneral.SharedInstance holds.
            Assert.True(PhonePlatform.Invoke(() => Application.Current.Resources.TryGetValue("Btn_Green_Submit", out var style)
                && style == DevicesStyleGeneral.SharedInstance["Btn_Green_Submit"]));
            Assert.Equal("Arial", PhonePlatform.Invoke(() => new Label { Style = (Style)Application.Current.Resources["Standard_Label"] }.FontFamily));
        }

        [Fact]
        public void SmallDeviceIsMeasuredAtItsExactDensity()
        {
            // At 2.625 this screen is about 411 x 731 device-independent units (1080 / 2.625, 1920
            // / 2.625). Rounding the density up to 3 would give 360 x 640 instead.
            DeviceDisplay.MainDisplayInfo = new DisplayInfo(1080, 1920, 2.625);
            try
            {
                Assert.True(App.IsASmallDevice());
            }
            finally
            {
                // MainDisplayInfo is static and shared by every test in the process, so the usual
                // display is put back even when the assertion fails.
                DeviceDisplay.MainDisplayInfo = new DisplayInfo(1080, 2340, 3);
            }
        }

        [Fact]
        public async Task RegistrationRefusesAnInvalidEmail()
        {
            AppStart.Start();
            // Every field is filled and the email matches its confirmation, so the only rule left
            // to fail is the address itself, which has no suffix after the domain.
            await PhonePlatform.Run(() => new RegistrationViewModel
            {
                FirstName = "Dana", LastName = "Reyes", Email = "dana@acme", ConfirmEmail = "dana@acme", Company = "Acme",
                Address1 = "1 Main St", City = "Austin", SelectedState = new DropDownListItem { Value = "TX" }, ZipCode = "78701",
                PhoneNumber = "5125550100"
            }.RegisterCommand.ExecuteAsync());

            // The expected text joins the alert's title and message with " | ". AlertShown waits
            // until any recorded alert contains it.
            Assert.True(await AppStart.AlertShown("Missing Information | Please enter a valid email."));
        }
    }
}
