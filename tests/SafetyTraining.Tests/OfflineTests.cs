/*
 * Checks offline mode: downloading meetings into a local SQLite database, working on one while
 * offline, and syncing it back to the service. It also checks how start-up migrates an old
 * database or creates new tables. WorkOnline flips the online switch on the Settings page's login
 * form and waits for the shell menu to shrink to two items or grow back to five. OpenMeeting opens
 * the older of the two downloaded meetings and waits until its attendees and photo have loaded.
 * The long test must run its stages in order, since each one reads what the one before stored.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static SafetyTraining.Tests.AppStart;
using System.Threading.Tasks;
using Quararel.Xamarin.Controls;
using SafetyTraining.Host;
using SafetyTraining.Models;
using SafetyTraining.Services;
using SafetyTraining.ViewModels;
using SafetyTraining.Views;
using SafetyTraining.Views.Settings;
using Splat;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace SafetyTraining.Tests
{
    public class OfflineTests
    {
        /// <summary>
        /// Five shell items online and two offline are how the switch is confirmed to have taken
        /// effect.
        /// </summary>
        static async Task WorkOnline(bool online)
        {
            await AppStart.Open<SettingsViewModel>("//settings");
            PhonePlatform.Invoke(() => ((LoginViewModel)Find<LoginContent>(AppStart.CurrentPage()).BindingContext).WorkOnline = online);
            Assert.True(await PhonePlatform.WaitUntil(() => Shell.Current.Items.Count == (online ? 5 : 2)));
        }

        static async Task<EditViewModel> OpenMeeting()
        {
            // The list must hold exactly the two meetings downloaded earlier.
            var list = await AppStart.Open<MeetingsListViewModel>("//toolboxtalks");
            Assert.True(await PhonePlatform.WaitUntil(() => list.Meetings.Count == 2));
            // Newest first by the date, not by its "MM-dd-yyyy" text.
            Assert.Equal("01-08-2027 12-22-2025", PhonePlatform.Invoke(() => string.Join(" ", list.Meetings.Select(m => m.MeetingDate))));
            // Meetings[1] is the older meeting, the one used below as id 101 and later synced.
            PhonePlatform.Invoke(() => list.SelectedMeeting = list.Meetings[1]);
            Assert.True(await AppStart.ScreenIs<EditPage>());
            var edit = PhonePlatform.Invoke(() => (EditViewModel)AppStart.CurrentPage().BindingContext);
            // Four attendees and a saved photo state show that the edit page has finished reading
            // from whichever data provider is current.
            Assert.True(await PhonePlatform.WaitUntil(() => edit.Users.DisplayedUsers.Count == 4 && edit.Photo.IsSaved));
            return edit;
        }

        [Fact]
        public async Task DownloadedMeetingIsWorkedOfflineThenSyncedToTheService()
        {
            AppStart.ReseedService();
            await AppStart.StartSignedIn();
            // A later meeting for the same crew is downloaded first, so its attendee rows come first.
            Assert.True(await PhonePlatform.Run(() => new RestService().SaveEvent(new TrainingEvent { Title = "Ladder Safety Refresher", Description = "", MeetingDate = "01-08-2027",
                Location = "", Project = "", Notes = "" }, new List<string> { "1" })));
            var settings = await AppStart.Open<SettingsViewModel>("//settings");
            var progress = new List<string>();
            // Records every BusyMessage change, so the whole sequence of progress texts can be
            // compared, down to the final empty string when the work ends.
            settings.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(settings.BusyMessage)) progress.Add(settings.BusyMessage); };
            PhonePlatform.Invoke(() => settings.IsDownloadTabSelected = true);
            await PhonePlatform.Run(() => settings.SaveMeetingsOfflineCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("Your scheduled meetings have been saved to this device."));
            // Local data is cleared first. Then each meeting gets its files and then its
            // attendees, the later meeting first.
            Assert.Equal(new[] { "Clearing Local Data...", "Downloading files for Ladder Safety Refresher", "Downloading attendees...",
                "Downloading files for Ladder Safety Basics", "Downloading attendees...", "Download Complete.", "" }, progress);
            // One pdf_*.pdf file per downloaded meeting is left in the data folder.
            Assert.Equal(2, Directory.GetFiles(PhonePlatform.DataFolder, "pdf_*.pdf").Length);

            // Offline, the meeting opens from the local database with its attendees; what is saved stays there.
            await WorkOnline(false);
            var edit = await OpenMeeting();
            // Ticks two attendees by their "Last, First" labels. Saving attendance then makes
            // exactly those two the people who can sign.
            PhonePlatform.Invoke(() => edit.Users.DisplayedUsers.Where(u => u.Label is "Moore, Alex" or "Diaz, Bianca").ToList().ForEach(u => u.IsChecked = true));
            await PhonePlatform.Run(() => edit.Users.SaveAttendanceCommand.ExecuteAsync());
            Assert.True(await PhonePlatform.WaitUntil(() => edit.Signatures.Signatures.Count == 2));
            await PhonePlatform.Run(() => edit.Signatures.SelectSignatureCommand.ExecuteAsync(edit.Signatures.Signatures.First(u => u.LastName == "Moore")));
            Assert.True(await AppStart.ScreenIs<EditSingleSignaturePage>());
            // The SignaturePad control wraps a Syncfusion pad. A stroke is drawn straight onto the
            // inner pad so that the outer Accept command becomes executable.
            var pad = PhonePlatform.Invoke(() => Find<SignaturePad>(AppStart.CurrentPage()));
            PhonePlatform.Invoke(() => Find<Syncfusion.XForms.SignaturePad.SfSignaturePad>(pad).AddStroke(new[] { new Point(10, 10), new Point(200, 80) }));
            Assert.True(await PhonePlatform.WaitUntil(() => pad.AcceptCommand.CanExecute(null)));
            // Accepting on the pad is what enables the view model's SaveSignatureCommand, which
            // the next wait checks for.
            PhonePlatform.Invoke(() => pad.AcceptCommand.Execute(null));
            Assert.True(await PhonePlatform.WaitUntil(() => edit.Signatures.SaveSignatureCommand.CanExecute(null)));
            await PhonePlatform.Run(() => edit.Signatures.SaveSignatureCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("Signature saved."));
            // A signature deleted offline leaves no file behind.
            var provider = Locator.Current.GetService<IDataProviderObservable>().CurrentDataProvider;
            var diaz = edit.Signatures.Signatures.First(u => u.LastName == "Diaz").TrainingUserId;
            // Saves and then deletes a signature for the second attendee directly through the
            // offline provider. Afterwards only the first signer's file may remain.
            Assert.True(await PhonePlatform.Run(() => provider.SaveSignature(101, diaz, new byte[] { 1 })));
            Assert.True(await PhonePlatform.Run(() => provider.DeleteSignature(101, diaz)));
            Assert.Single(Directory.GetFiles(PhonePlatform.DataFolder, "sig_*"));
            // The bytes of the captured photo become the meeting photo. The same bytes are
            // compared after reopening the meeting and again after the sync.
            var photo = File.ReadAllBytes((await Xamarin.Essentials.MediaPicker.CapturePhotoAsync()).FullPath);
            PhonePlatform.Invoke(() => edit.Photo.Photo = photo);
            Assert.True(await PhonePlatform.WaitUntil(() => edit.Photo.UploadCommand.CanExecute(null)));
            await PhonePlatform.Run(() => edit.Photo.UploadCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("The photo has been saved."));
            PhonePlatform.Invoke(() => edit.Settings.NewNotes = "Bring ladders");
            await PhonePlatform.Run(() => edit.Settings.UpdateCommand.ExecuteAsync());

            // Popping to root and reopening rereads the meeting from the local database. The
            // asserts after it show that attendance, photo and signature were stored, not just
            // kept in memory.
            await PhonePlatform.Run(() => Shell.Current.Navigation.PopToRootAsync());
            edit = await OpenMeeting();
            Assert.Equal(new[] { "Diaz, Bianca", "Moore, Alex" }, PhonePlatform.Invoke(() => edit.Users.DisplayedUsers.Where(u => u.IsChecked).Select(u => u.Label).ToArray()));
            Assert.Equal(photo, edit.Photo.Photo);
            await PhonePlatform.Run(() => edit.Signatures.SelectSignatureCommand.ExecuteAsync(edit.Signatures.Signatures.First(u => u.LastName == "Moore")));
            Assert.NotNull(edit.Signatures.SelectedSignatureBytes);
            await PhonePlatform.Run(() => Shell.Current.Navigation.PopToRootAsync());

            // Back online, the Sync tab lists the offline meetings and uploads the chosen one.
            await WorkOnline(true);
            settings = await AppStart.Open<SettingsViewModel>("//settings");
            // The Sync tab lists both offline meetings, each keyed by its id as a string Value.
            Assert.True(await PhonePlatform.WaitUntil(() => settings.Meetings.Count == 2));
            PhonePlatform.Invoke(() => settings.SelectedMeeting = settings.Meetings.Single(m => m.Value == "101"));
            // A sync the service refuses is told, not shown as done, and can be made again.
            Xamarin.Essentials.Preferences.Set("uuid", "ANOTHER-PHONE");
            await PhonePlatform.Run(() => settings.SyncMeetingCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("The meeting cannot be synced right now."));
            Xamarin.Essentials.Preferences.Set("uuid", "PHONE-DANA-0001");
            await PhonePlatform.Run(() => settings.SyncMeetingCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("'Ladder Safety Basics' has been synced to the cloud."));
            // A RestService built with the registered IVariables reads the service's state
            // directly, without going through the app's screens.
            var service = new RestService(Locator.Current.GetService<IVariables>());
            var attendance = await service.GetAttendance(101);
            // Here Selected is numeric, unlike the string "1" of the groups. Only the two
            // attendees ticked offline come back attended, in this order.
            Assert.Equal(new[] { "Diaz", "Moore" }, attendance.Where(a => a.Selected == 1).Select(a => a.LastName));
            // The signature that was saved offline now has an uploaded file whose path starts with
            // the meeting's id.
            Assert.Contains("uploads/sig_101_10_", attendance.Single(a => a.LastName == "Moore").SignatureFile);
            var meeting = (await service.GetTrainingEvents(false)).Single(m => m.TrainingEventId == 101);
            // The service must hand back exactly the photo bytes that were taken offline.
            Assert.Equal(photo, await service.GetPhotoBytes(meeting.PictureFile));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task StartMigratesA15DatabaseKeepingItsMenuOrCreatesCurrentTables(bool from15)
        {
            // The service is started and the platform reset without any sign-in, so the only
            // database on the device is whatever this test writes.
            AppStart.StartService();
            PhonePlatform.Reset();
            if (from15)
            {
                // Version 1.5 kept its database in Android's databases folder, its menu without rowId.
                Directory.CreateDirectory(Path.Combine(PhonePlatform.DataFolder, "databases"));
                using var old = new SQLiteConnection(Path.Combine(PhonePlatform.DataFolder, "databases", "srtdb"));
                // The old tables use short column names, and the menu has no rowId column. Two
                // menu rows are inserted to check that the migration keeps them.
                old.Execute("CREATE TABLE menu (t TEXT, a TEXT, au INTEGER, o INTEGER, oo INTEGER)");
                old.Execute("CREATE TABLE trainingEventUsers (id INTEGER PRIMARY KEY, te INTEGER, tu INTEGER, f TEXT, l TEXT, s INTEGER, sf TEXT)");
                old.Execute("CREATE TABLE trainingEvents (te INTEGER PRIMARY KEY, t TEXT, md TEXT)");
                old.Execute("CREATE INDEX trainingEventsIdx1 ON trainingEvents(md)");
                old.Execute("INSERT INTO menu VALUES ('Settings', 'settings', 1, 1, 0), ('Safety Docs', 'docs', 1, 2, 1)");
            }
            PhonePlatform.StartApp();

            Assert.True(await AppStart.ScreenIs<LoginPage>());
            var menu = await Locator.Current.GetService<IMenuItemDatabase>().GetAllMenuItems();
            // After migration the kept menu rows get RowId 1 and 2, in insertion order. A fresh
            // install has no menu rows at all.
            Assert.Equal(from15 ? new[] { "1 Settings", "2 Safety Docs" } : new string[0], menu.Select(m => $"{m.RowId} {m.Title}"));
            using var db = new SQLiteConnection(App.GetDatabaseFilePath());
            // Either way the DbVersion table records 2.0, and all three current tables exist with
            // columns.
            Assert.Equal("2.0", db.ExecuteScalar<string>("SELECT CurrentVersion FROM DbVersion"));
            Assert.All(new[] { "menu", "trainingEvents", "trainingEventUsers" }, t => Assert.NotEmpty(db.GetTableInfo(t)));
        }
    }
}
