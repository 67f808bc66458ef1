/*
 * Exercises the Safety Docs page and two reusable controls, a document picker and a geo-location
 * tag, inside a signed-in app. Docs reads the names bound to the page's single ListView. Show
 * pushes a plain ContentPage around a control and waits until the platform has enabled it, so the
 * control's buttons and gestures respond as they would on a real page.
 */
using System.Linq;
using System.Threading.Tasks;
using Quararel.Xamarin.Controls;
using Quararel.Xamarin.Models;
using Quararel.Xamarin.Pages;
using SafetyTraining.Host;
using Xamarin.Forms;
using Xunit;

namespace SafetyTraining.Tests
{
    public class SafetyDocsAndControlsTests
    {
        /// <summary>
        /// Single throws if the page's StackLayout holds no ListView or more than one. The names
        /// come back in list order.
        /// </summary>
        static string[] Docs(SafetyDocsPage page) => PhonePlatform.Invoke(() =>
            ((StackLayout)page.Content).Children.OfType<ListView>().Single().ItemsSource.Cast<SafetyDocItem>().Select(d => d.Name).ToArray());

        /// <summary>Shows a page holding the view in the started app, as a page of the app would.</summary>
        static async Task Show(View view)
        {
            await PhonePlatform.Run(() => Shell.Current.Navigation.PushAsync(new ContentPage { Content = new StackLayout { Children = { view } } }));
            // Until IsPlatformEnabled is true, clicks and taps sent to the control may find
            // nothing attached, so every later step waits for this.
            Assert.True(await PhonePlatform.WaitUntil(() => view.IsPlatformEnabled));
        }

        [Fact]
        public async Task SafetyDocsListsTheAccountsDocumentsAndThePickerTakesAndClearsOne()
        {
            await AppStart.StartSignedIn();
            await PhonePlatform.Run(() => Shell.Current.GoToAsync("//docs"));
            Assert.True(await AppStart.ScreenIs<SafetyDocsPage>());
            var docsPage = (SafetyDocsPage)AppStart.CurrentPage();
            var names = new[] { "Hazard Communication Program", "Emergency Action Plan", "Lockout/Tagout Procedure" };
            // The wait needs the exact three names in this order, not just three items.
            Assert.True(await PhonePlatform.WaitUntil(() => Docs(docsPage).SequenceEqual(names)));

            // The picker is given the docs page's own provider, so the page it opens lists the
            // same three documents.
            var picker = PhonePlatform.Invoke(() => new SafetyDocsPicker { HeaderText = "Safety Doc", SafetyDocProvider = docsPage.SafetyDocProvider });
            await Show(picker);
            PhonePlatform.Invoke(() => ((IButtonController)picker.FindByName<ImageButton>("AddButton")).SendClicked());
            // The Add button opens the docs page in picker mode, and the wait checks both the mode
            // and the three documents loaded.
            Assert.True(await PhonePlatform.WaitUntil(() => AppStart.CurrentPage() is SafetyDocsPage p && p.UseAsPicker && Docs(p).Length == 3));
            // Tapping row index 1 picks the second document. The picker must show its name and
            // take its URL, which ends in doc_2.pdf.
            PhonePlatform.Invoke(() => ((StackLayout)((ContentPage)AppStart.CurrentPage()).Content).Children.OfType<ListView>().Single().NotifyRowTapped(1, null));
            Assert.True(await PhonePlatform.WaitUntil(() => picker.IsDocumentSelected));
            Assert.Equal("Emergency Action Plan", PhonePlatform.Invoke(() => picker.FindByName<Entry>("SelectedValueEntry").Text));
            Assert.EndsWith("files/doc_2.pdf", picker.SelectedDocument.Url);

            // Clearing must reset both IsDocumentSelected and SelectedDocument.
            PhonePlatform.Invoke(() => picker.ClearCommand.Execute(null));
            Assert.True(await PhonePlatform.WaitUntil(() => !picker.IsDocumentSelected));
            Assert.Null(picker.SelectedDocument);
        }

        [Fact]
        public async Task GeoLocationTagsTheLastKnownLocationAndClearsIt()
        {
            await AppStart.StartSignedIn();
            var geo = PhonePlatform.Invoke(() => new GeoLocation { HeaderText = "Location" });
            await Show(geo);
            // The frame's first gesture recognizer is the control's tap target. The same tap adds
            // a tag when none is set and removes it when one is.
            void Tap() => PhonePlatform.Invoke(() => ((TapGestureRecognizer)geo.FindByName<Frame>("FrameBorder").GestureRecognizers[0]).SendTapped(geo));
            string Label() => PhonePlatform.Invoke(() => geo.FindByName<Label>("AddGeoTagLabel").Text);
            Tap();
            Assert.True(await PhonePlatform.WaitUntil(() => geo.Coordinates != null));
            // The coordinates are those of Geolocation.LastKnownLocation, which the next block
            // empties to force a failure.
            Assert.Equal((29.7604, -95.3698), (geo.Coordinates.Latitude, geo.Coordinates.Longitude));
            Assert.Equal("Remove Geo Tag", Label());
            Tap();
            Assert.Null(geo.Coordinates);
            Assert.Equal("Add Geo Tag", Label());

            // LastKnownLocation is static and shared by later tests, so it is saved here and
            // restored in the finally, even if an assert fails.
            var known = Xamarin.Essentials.Geolocation.LastKnownLocation;
            Xamarin.Essentials.Geolocation.LastKnownLocation = null;
            try
            {
                Tap();
                // With no known location the tap leaves the coordinates null and puts the failure
                // text in the label where the action text was.
                Assert.True(await PhonePlatform.WaitUntil(() => Label() == "Failed to get location for unknown reason."));
                Assert.Null(geo.Coordinates);
            }
            finally
            {
                Xamarin.Essentials.Geolocation.LastKnownLocation = known;
            }
        }
    }
}
