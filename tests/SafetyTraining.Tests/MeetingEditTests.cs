/*
 * Works through each tab of a meeting's edit page: training material, attendees, signatures,
 * photo, details and email. Every test first reseeds the training service and opens the meeting
 * with OpenMeeting. It then acts the way a person would, with taps and command runs on the main
 * thread. The outcome is checked on two sides: on the page, and on the service through RestService
 * calls, the Held listing and AppStart.Outbox. Several tests end by saving a different "uuid"
 * preference, so that the service refuses the next call and the app's refusal path can be checked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using SafetyTraining.Host;
using SafetyTraining.Models;
using SafetyTraining.Services;
using SafetyTraining.Views;
using Syncfusion.XForms.SignaturePad;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static SafetyTraining.Tests.AppStart;
using static SafetyTraining.Tests.MeetingTests;

namespace SafetyTraining.Tests
{
    public class MeetingEditTests
    {
        [Fact]
        public async Task TrainingTabShowsThePdfInTheChosenLanguageAndEmailsTheMaterial()
        {
            AppStart.ReseedService();
            var (page, vm) = await OpenMeeting(102);
            var training = vm.Training;
            // This is the English PDF's text operators: a font of size 18 is set, the position is
            // moved to 72, 720 and the meeting title is drawn.
            Assert.Equal("BT /F1 18 Tf 72 720 Td (Fall Protection Harness Inspection) Tj ET", PdfText(training.PdfFileToShow));

            Tap(page, "ES");
            // The wait rules out a busy or empty PdfFileToShow before reading the file, then looks
            // for the Spanish title.
            await Wait(() => !training.IsBusy && training.PdfFileToShow != "" && PdfText(training.PdfFileToShow).Contains("Inspección del arnés"));

            await PhonePlatform.Run(() => training.EmailMaterialCommand.ExecuteAsync());
            // The confirmation names the account's address, and a second alert follows once the
            // mail is sent.
            Assert.True(await AppStart.AlertShown("Email Training Material? | This training material will be emailed to dana.reyes@acme.test. -> Email"));
            Assert.True(await AppStart.AlertShown("The requested training material has been emailed to dana.reyes@acme.test."));
            // The outbox was emptied by the reseed, so it holds exactly one mail. Its body names
            // the Spanish file, so the chosen language carries over into the mail.
            var mail = (await AppStart.Outbox()).Single();
            Assert.Equal("dana.reyes@acme.test", (string)mail["to"]);
            Assert.Contains("tbt_2_es.pdf", (string)mail["body"]);

            // The service no longer knows this phone: "Invalid UUID" sends the person to sign in.
            Preferences.Set("uuid", "ANOTHER-PHONE");
            await PhonePlatform.Run(() => training.EmailMaterialCommand.ExecuteAsync());
            // The refused call ends on the sign-in page.
            Assert.True(await AppStart.ScreenIs<LoginPage>());
        }

        [Fact]
        public async Task AttendeesTabSearchesSelectsAndSavesOnlyTheChanges()
        {
            AppStart.ReseedService();
            var (page, vm) = await OpenMeeting(102);
            var users = vm.Users;
            // Renders each shown user as its label, with "+" when ticked, joined by "|". One
            // string then shows both the order and the selection.
            string Shown() => PhonePlatform.Invoke(() => string.Join("|", users.DisplayedUsers.Select(x => x.Label + (x.IsChecked ? "+" : ""))));
            // Six invited employees are sorted by last name, and two of them are already marked
            // present.
            Assert.Equal("Brooks, Eli|Diaz, Bianca+|Moore, Alex+|Nguyen, Carl|Ortiz, Sam|Reyes, Dana", Shown());
            Assert.Equal("Showing 6 of 6 Employees", users.DisplayedCountLabel);

            PhonePlatform.Invoke(() => users.UserSearchTerms = "or");
            await PhonePlatform.Run(() => users.FilterUsersCommand.ExecuteAsync());
            // "or" is found in both "Moore" and "Ortiz", so the filter ignores case. The count
            // label then counts only the filtered users.
            Assert.Equal("Moore, Alex+|Ortiz, Sam", Shown());
            Assert.Equal("Showing 2 of 2 Employees", users.DisplayedCountLabel);
            Tap(page, "Unselect All");
            // Unselect All and Select All act on the two users shown.
            Assert.Equal("Moore, Alex|Ortiz, Sam", Shown());
            Tap(page, "Select All");
            Assert.Equal("Moore, Alex+|Ortiz, Sam+", Shown());

            // Meanwhile another trainer marks Eli Brooks present; only the changes go out, so that stays.
            Assert.True(await PhonePlatform.Run(() => new RestService().Save(102, new List<EventUser> { new EventUser { TrainingUserId = 14, Selected = 1 } })));
            Tap(page, "Save Attendance");
            Assert.True(await AppStart.AlertShown("Attendance has been saved!"));
            // The signatures show four people: the mark made by the other save, the one kept from
            // before, and the two just ticked.
            await Wait(() => string.Join("|", vm.Signatures.Signatures.Select(s => s.LastName)) == "Brooks|Diaz|Moore|Ortiz");

            // Past 250 invited employees the label tells that some are hidden.
            Assert.True(await PhonePlatform.Run(async () =>
            {
                // 6 invited + 245 new employees in group 1 = 251, which is one more than the 250
                // the page lists.
                for (var i = 0; i < 245; i++) await new RestService().Save(new TrainingUser { TrainingUserId = "0", FirstName = "Crew", LastName = $"Member {i}", UserGroups = "1" });
                return true;
            }));
            // Back at the root the meeting can be opened again. It is opened without a new
            // sign-in, because the app is still signed in.
            await PhonePlatform.Run(() => Shell.Current.Navigation.PopToRootAsync());
            (_, vm) = await OpenMeeting(102, signIn: false);
            Assert.Equal("Showing 250 of 251 Employees", vm.Users.DisplayedCountLabel);

            // A save the service refuses is told, not dropped.
            Preferences.Set("uuid", "ANOTHER-PHONE");
            // ^= true flips one box, so there is a change to send.
            PhonePlatform.Invoke(() => vm.Users.DisplayedUsers.First().IsChecked ^= true);
            await PhonePlatform.Run(() => vm.Users.SaveAttendanceCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("The attendance cannot be saved right now."));
        }

        [Fact]
        public async Task SignaturesTabSavesADrawnSignatureThenLoadsAndDeletesIt()
        {
            AppStart.ReseedService();
            var (page, vm) = await OpenMeeting(102);
            // Null while Save reloads the list and the row is missing.
            string Icon(string name) => PhonePlatform.Invoke(() => ((FileImageSource)Find<Image>(page, i => (i.BindingContext as EventUser)?.LastName == name)?.Source)?.File);
            async Task<Page> Choose(string name)
            {
                PhonePlatform.Invoke(() =>
                {
                    // Finds the row's StackLayout that carries a gesture for that last name and
                    // runs its tap command with its parameter, as a tap would.
                    var tap = (TapGestureRecognizer)Find<StackLayout>(page, s => (s.BindingContext as EventUser)?.LastName == name && s.GestureRecognizers.Count > 0).GestureRecognizers[0];
                    tap.Command.Execute(tap.CommandParameter);
                });
                Assert.True(await AppStart.ScreenIs<EditSingleSignaturePage>());
                return AppStart.CurrentPage();
            }
            bool Shows(Page p, string text) => Find<Button>(p, b => b.Text == text).IsVisible;
            // An unsigned row shows signatureNav.png, and a signed one signatureNav_sel.png.
            Assert.Equal("signatureNav.png", Icon("Moore"));

            var signaturePage = await Choose("Moore");
            // Save Signature stays hidden until a drawing has been accepted.
            Assert.False(Shows(signaturePage, "Save Signature"));
            PhonePlatform.Invoke(() => Find<SfSignaturePad>(signaturePage).AddStroke(new[] { new Point(10, 10), new Point(120, 60), new Point(220, 20) }));
            // Accept appears only once a stroke is on the pad.
            await Wait(() => Shows(signaturePage, "Accept"));
            Tap(signaturePage, "Accept");
            await Wait(() => Shows(signaturePage, "Save Signature"));
            Tap(signaturePage, "Save Signature");
            Assert.True(await AppStart.AlertShown("Signature saved."));
            // After the save the app goes back to the meeting page, and the row's icon changes.
            await Wait(() => AppStart.CurrentPage() == page && Icon("Moore") == "signatureNav_sel.png");

            signaturePage = await Choose("Moore");
            // When the page opens again, the stored signature loads into SelectedSignatureBytes.
            // Delete appears and Save stays hidden, because nothing new has been drawn.
            await Wait(() => vm.Signatures.SelectedSignatureBytes != null && Shows(signaturePage, "Delete Signature") && !Shows(signaturePage, "Save Signature"));
            Tap(signaturePage, "Delete Signature");
            Assert.True(await AppStart.AlertShown("The signature has been deleted."));
            await Wait(() => AppStart.CurrentPage() == page && Icon("Moore") == "signatureNav.png");
            // After the delete, every signature the service holds for meeting 102 has an empty
            // file.
            Assert.All(await PhonePlatform.Run(() => new RestService().GetSignatures(102)), s => Assert.Equal("", s.SignatureFile));
        }

        [Fact]
        public async Task PhotosTabUploadsATakenPhotoThatLoadsAgainAndDeletesIt()
        {
            AppStart.ReseedService();
            var (page, vm) = await OpenMeeting(101);
            bool Shows(string text) => Find<Button>(page, b => b.Text == text).IsVisible;
            // Meeting 101 starts with no photo, so there is nothing to upload.
            Assert.Null(vm.Photo.Photo);
            Assert.False(Shows("Upload Photo"));

            Tap(page, "Camera");
            await Wait(() => Shows("Upload Photo"));
            // Keeps the bytes of the picture the camera stub made, to compare with what the
            // service returns.
            var taken = vm.Photo.Photo;
            Tap(page, "Upload Photo");
            Assert.True(await AppStart.AlertShown("The photo has been saved."));
            // The meeting's PictureFile names the stored photo, and fetching it gives back the
            // same bytes.
            var stored = (await Held()).Single(m => m.TrainingEventId == 101).PictureFile;
            Assert.Equal(taken, await PhonePlatform.Run(() => new RestService().GetPhotoBytes(stored)));

            (page, vm) = await OpenMeeting(101);
            await Wait(() => vm.Photo.Photo != null && Shows("Delete Photo") && !Shows("Upload Photo"));
            Assert.Equal(taken, vm.Photo.Photo);
            Tap(page, "Delete Photo");
            Assert.True(await AppStart.AlertShown("Delete Photo? | Are you sure you want to delete this photo? -> Delete"));
            Assert.True(await AppStart.AlertShown("The photo has been removed."));
            // Deleting the photo clears PictureFile to "" but keeps the meeting.
            Assert.Equal("", (await Held()).Single(m => m.TrainingEventId == 101).PictureFile);
        }

        [Fact]
        public async Task DetailsTabUpdatesFieldsAndGroupsAndDeletesTheMeeting()
        {
            AppStart.ReseedService();
            // A device whose culture puts the day first still reads the saved "MM-dd-yyyy" date.
            PhonePlatform.Init();
            // The main thread's culture is kept so it can be restored; only the meeting's load
            // runs under en-GB.
            var culture = PhonePlatform.Invoke(() => CultureInfo.CurrentCulture);
            PhonePlatform.Invoke(() => CultureInfo.CurrentCulture = new CultureInfo("en-GB"));
            // Under en-GB a day-first parse would read "12-22-2025" as month 22, which fails. The
            // assert below expects 22 December 2025.
            var (_, vm) = await OpenMeeting(101);
            PhonePlatform.Invoke(() => CultureInfo.CurrentCulture = culture);
            var details = vm.Settings;
            Assert.Equal(("Ladder Safety Basics", "Weekly Toolbox Talk", new DateTime(2025, 12, 22), "Main Yard", "Riverside Tower"),
                (details.NewTitle, details.NewDescription, details.NewDate, details.NewLocation, details.NewProject));
            // Of the three groups, only the first is ticked for this meeting.
            Assert.Equal(new[] { true, false, false }, details.EmployeeGroups.Select(g => g.IsChecked));

            PhonePlatform.Invoke(() =>
            {
                details.NewTitle = "Ladder Safety Refresher";
                details.NewDate = new DateTime(2026, 1, 5);
                details.NewNotes = "Bring ladders";
                // Ticking the third group adds it to the first, which stays ticked.
                details.EmployeeGroups[2].IsChecked = true;
            });
            await PhonePlatform.Run(() => details.UpdateCommand.ExecuteAsync());
            var held = (await Held()).Single(m => m.TrainingEventId == 101);
            // The date goes back as "01-05-2026", month first, whatever the device's culture is.
            Assert.Equal(("Ladder Safety Refresher", "01-05-2026", "Bring ladders", "Main Yard"), (held.Title, held.MeetingDate, held.Notes, held.Location));
            var groups = await PhonePlatform.Run(() => new RestService().GetUserGroups(101));
            // Two groups are selected now: the original one and the newly ticked one.
            Assert.Equal(new[] { "Field Crew", "Supervisors" }, groups.Where(g => g.Selected == "1").Select(g => g.Name));

            await PhonePlatform.Run(() => details.DeleteCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("Delete Meeting? | Are you sure you want to delete this meeting? -> Delete"));
            // The meeting is gone from the service's list.
            Assert.DoesNotContain(101, (await Held()).Select(m => m.TrainingEventId));
            // Deleting it again fails, and the person is told.
            await PhonePlatform.Run(() => details.DeleteCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("The meeting cannot be deleted right now."));
        }

        [Fact]
        public async Task EmailTabRefusesAnInvalidAddressSendsTheReportAndKeepsATickedCc()
        {
            AppStart.ReseedService();
            var (_, vm) = await OpenMeeting(103);
            var email = vm.Email;
            // The To field starts with the signed-in account's address, and both CC fields are
            // blank and unticked.
            Assert.Equal(("dana.reyes@acme.test", "", false), (email.ToEmail, email.Cc1Email, email.IsCc1Selected));

            PhonePlatform.Invoke(() => { email.ToEmail = "dana@example.com"; email.Cc1Email = "not-an-address"; });
            await PhonePlatform.Run(() => email.EmailCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("Invalid Email | Please enter valid email addresses."));
            // One invalid CC blocks the whole send, so no mail goes out at all.
            Assert.Empty(await AppStart.Outbox());

            PhonePlatform.Invoke(() => { email.Cc1Email = "safety.lead@example.com"; email.IsCc1Selected = true; email.Cc2Email = "site.office@example.com"; });
            await PhonePlatform.Run(() => email.EmailCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("The report has been emailed to dana@example.com."));
            // One mail each for To, CC 1 and CC 2, in that order.
            Assert.Equal(new[] { "dana@example.com", "safety.lead@example.com", "site.office@example.com" }, (await AppStart.Outbox()).Select(m => (string)m["to"]));

            // The next report starts with the CC whose Save was ticked, and only that one.
            await PhonePlatform.Run(() => Shell.Current.Navigation.PopAsync());
            await PhonePlatform.Run(() => Shell.Current.Navigation.PopToRootAsync());
            (_, vm) = await OpenMeeting(102, signIn: false);
            // On the next meeting's report only the CC that was ticked to be kept comes back; the
            // unticked CC 2 is blank.
            Assert.Equal(("safety.lead@example.com", true, ""), (vm.Email.Cc1Email, vm.Email.IsCc1Selected, vm.Email.Cc2Email));
        }
    }
}
