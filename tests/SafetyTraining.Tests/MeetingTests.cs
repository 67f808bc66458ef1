/*
 * Drives the meeting screens end to end in the started app and checks the results against the
 * service. The helpers at the top are shared by both tests. Tap finds a button by its text and
 * clicks it. Wait fails the test unless a condition comes true. PdfText takes the one text-drawing
 * line out of a downloaded PDF. Held reads the meetings back through a new RestService. MyMeetings
 * and OpenMeeting walk from sign-in to a loaded edit page. Both tests first reseed the service and
 * sign in, so the three seeded meetings are their known starting state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static SafetyTraining.Tests.AppStart;
using System.Text;
using System.Threading.Tasks;
using Quararel.Xamarin.Controls;
using SafetyTraining.Host;
using SafetyTraining.Models;
using SafetyTraining.Services;
using SafetyTraining.ViewModels;
using SafetyTraining.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SafetyTraining.Tests
{
    public class MeetingTests
    {
        /// <summary>A tap on the button showing the text (its command runs when it is enabled).</summary>
        internal static void Tap(Page page, string text) =>
            PhonePlatform.Invoke(() => ((IButtonController)All(page).OfType<Button>().First(b => b.Text == text)).SendClicked());

        /// <summary>
        /// Wraps PhonePlatform.WaitUntil in Assert.True, so a condition that never comes true fails
        /// the test instead of handing back a false that a caller could ignore.
        /// </summary>
        internal static async Task Wait(System.Func<bool> condition) => Assert.True(await PhonePlatform.WaitUntil(condition));

        /// <summary>The line of text the service's one-page PDF shows.</summary>
        internal static string PdfText(string path) => Encoding.Latin1.GetString(File.ReadAllBytes(path)).Split('\n').First(l => l.EndsWith("Tj ET"));

        /// <summary>The meetings the service now holds for dana, read with the app's own client.</summary>
        internal static Task<List<TrainingEvent>> Held() => PhonePlatform.Run(() => new RestService().GetTrainingEvents(false));

        /// <summary>
        /// Takes the list's view model from the page now shown, so it must be called while My
        /// Meetings is current. It waits until meetings are loaded and the list is idle, so later
        /// First and Select calls see the full list.
        /// </summary>
        internal static async Task<MeetingsListViewModel> MyMeetings()
        {
            var list = PhonePlatform.Invoke(() => (MeetingsListViewModel)AppStart.CurrentPage().BindingContext);
            await Wait(() => list.Meetings.Count > 0 && !list.IsBusy);
            return list;
        }

        /// <summary>Signs dana in and chooses the meeting in My Meetings; returns the edit page once its tabs have loaded.</summary>
        internal static async Task<(Page Page, EditViewModel Vm)> OpenMeeting(int id, bool signIn = true)
        {
            // Passing false lets a caller that is already on My Meetings reuse the rest of the
            // flow without a fresh sign-in.
            if (signIn) await AppStart.StartSignedIn();
            var list = await MyMeetings();
            // Setting SelectedMeeting on the view model, not tapping a row, is what leads to the
            // edit page. First throws if the id is not among the loaded meetings.
            PhonePlatform.Invoke(() => list.SelectedMeeting = list.Meetings.First(m => m.TrainingEventId == id));
            await Wait(() => AppStart.CurrentPage() is EditPage);
            var page = AppStart.CurrentPage();
            var vm = PhonePlatform.Invoke(() => (EditViewModel)page.BindingContext);
            // The edit view model loads its main part and its Training, Users and Settings parts
            // separately. The page is handed back only when all are idle and the employee groups
            // have arrived, so callers can read them without racing those loads.
            await Wait(() => !vm.IsBusy && !vm.Training.IsBusy && !vm.Users.IsBusy && !vm.Settings.IsBusy && vm.Settings.EmployeeGroups.Count > 0);
            return (page, vm);
        }

        [Fact]
        public async Task MyMeetingsListsNewestFirstWithStatusColoursFiltersAndOpens()
        {
            AppStart.ReseedService();
            await AppStart.StartSignedIn();
            var page = AppStart.CurrentPage();
            var list = await MyMeetings();

            // The three seeded meetings must come back newest first, in exactly this id order.
            Assert.Equal(new[] { 101, 102, 103 }, list.Meetings.Select(m => m.TrainingEventId));
            // Reads the colour from the single Frame inside each realised cell through
            // TemplatedItems, so the check covers what the list renders, not just the model. The
            // colours run white, yellow, green in row order.
            var colours = PhonePlatform.Invoke(() => ((ITemplatedItemsView<Cell>)Find<ListView>(page)).TemplatedItems
                .Select(c => All(((ViewCell)c).View).OfType<Frame>().Single().BackgroundColor).ToList());
            Assert.Equal(new[] { Color.White, Color.Yellow, Color.Green }, colours);
            Assert.True(Find<Button>(page, b => b.Text == "New Meeting").IsVisible);

            // Ticking the filter box reloads the list. The wait needs both the new count and
            // IsBusy cleared before the statuses are read.
            PhonePlatform.Invoke(() => Find<ColoredCheckbox>(page).IsChecked = true);
            await Wait(() => list.Meetings.Count == 2 && !list.IsBusy);
            Assert.Equal(new[] { "O", "S" }, list.Meetings.Select(m => m.Status));

            // This time the row is selected through the ListView itself, which checks that list
            // selection also opens the meeting. The edit page's Title shows which meeting opened.
            PhonePlatform.Invoke(() => Find<ListView>(page).SelectedItem = list.Meetings[1]);
            Assert.True(await AppStart.ScreenIs<EditPage>());
            Assert.Equal("Fall Protection Harness Inspection", PhonePlatform.Invoke(() => ((EditViewModel)AppStart.CurrentPage().BindingContext).Title));
        }

        [Fact]
        public async Task NewMeetingBrowsesSearchesStepsBackAndSavesOnlyAValidMeeting()
        {
            AppStart.ReseedService();
            await AppStart.StartSignedIn();
            // The New Meeting command is run and awaited directly on the list's view model, so
            // navigation has started before ScreenIs is checked.
            await PhonePlatform.Run(() => ((MeetingsListViewModel)AppStart.CurrentPage().BindingContext).NewMeetingCommand.ExecuteAsync());
            Assert.True(await AppStart.ScreenIs<CreateNewMeetingPage>());
            var page = AppStart.CurrentPage();
            var vm = PhonePlatform.Invoke(() => (CreateNewMeetingViewModel)page.BindingContext);
            // The flow opens on the sources step with exactly two sources loaded.
            await Wait(() => vm.IsSourcesShown && vm.Sources.Count == 2 && !vm.IsBusy);

            // Email support opens a draft, not a sent mail. The single draft must have a single
            // recipient.
            await PhonePlatform.Run(() => vm.EmailSupportCommand.ExecuteAsync());
            Assert.Equal("info@support.example", Email.Drafts.Single().To.Single());

            // Source, category, talk: each step shows the next list, then the talk's PDF.
            PhonePlatform.Invoke(() => vm.SelectedSource = vm.Sources.First(s => s.Name == "Construction"));
            await Wait(() => vm.IsCategoriesShown && vm.Categories.Count == 3 && !vm.IsBusy);
            PhonePlatform.Invoke(() => vm.SelectedCategory = vm.Categories.First(c => c.Name == "Ladders & Scaffolds"));
            await Wait(() => vm.IsToolboxTalksShown && vm.ToolBoxTalks.Count == 1 && !vm.IsBusy);
            PhonePlatform.Invoke(() => vm.SelectedToolBoxTalk = vm.ToolBoxTalks[0]);
            // PdfFileToShow is an empty string until a file is ready. Waiting for it to change,
            // not only for IsBusy to clear, makes sure PdfText has a path to read.
            await Wait(() => vm.IsPreviewShown && !vm.IsBusy && vm.PdfFileToShow != "");
            Assert.Equal("BT /F1 18 Tf 72 720 Td (Ladder Safety Basics) Tj ET", PdfText(vm.PdfFileToShow));
            // The ES button reloads the same talk in Spanish. The wait rereads the PDF on every
            // poll until the translated text appears.
            Tap(page, "ES");
            await Wait(() => !vm.IsBusy && vm.PdfFileToShow != "" && PdfText(vm.PdfFileToShow).Contains("Seguridad"));

            // Back steps through talks and categories to the sources.
            var back = PhonePlatform.Invoke(() => Shell.GetBackButtonBehavior(page));
            // One back press per condition, in order. Each press must reveal exactly one level up
            // before the next press is made.
            foreach (var shown in new System.Func<bool>[] { () => vm.IsToolboxTalksShown, () => vm.IsCategoriesShown, () => vm.IsSourcesShown })
            {
                // Runs the Shell back-button behaviour's own command with its own
                // CommandParameter, read from the page.
                PhonePlatform.Invoke(() => back.Command.Execute(back.CommandParameter));
                await Wait(shown);
            }

            // A keyword search goes straight to the talks.
            PhonePlatform.Invoke(() => vm.SearchTerms = "forklift");
            // The search is awaited, so ToolBoxTalks already holds the single match when it is
            // read.
            await PhonePlatform.Run(() => vm.SearchCommand.ExecuteAsync());
            Assert.Equal("Forklift Pre-Shift Inspection", vm.ToolBoxTalks.Single().Title);
            PhonePlatform.Invoke(() => vm.SelectedToolBoxTalk = vm.ToolBoxTalks[0]);
            await Wait(() => vm.IsPreviewShown && !vm.IsBusy && vm.PdfFileToShow != "");
            // From the preview, Create Meeting moves to the confirmation step. The title is
            // prefilled from the talk, and only the first employee group starts ticked.
            await PhonePlatform.Run(() => vm.CreateMeetingCommand.ExecuteAsync());
            Assert.True(vm.IsConfirmationShown);
            Assert.Equal("Forklift Pre-Shift Inspection", vm.NewTitle);
            Assert.Equal(new[] { true, false, false }, vm.EmployeeGroups.Select(g => g.IsChecked));

            // An empty title, then no group, are refused and nothing is saved.
            PhonePlatform.Invoke(() => vm.NewTitle = " ");
            // A title of only whitespace counts as empty and is refused.
            await PhonePlatform.Run(() => vm.ConfirmMeetingCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("Please enter a title."));
            // The title and location are now valid, but the only ticked group is cleared, so the
            // next confirm must fail on the group.
            PhonePlatform.Invoke(() => { vm.NewTitle = "Forklift Refresher"; vm.NewLocation = "Dock 4"; vm.EmployeeGroups[0].IsChecked = false; });
            await PhonePlatform.Run(() => vm.ConfirmMeetingCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("Please select a group."));
            // Still three meetings on the service, so neither refused confirm reached it.
            Assert.Equal(3, (await Held()).Count);

            // Ticking the second group makes the confirmation valid.
            PhonePlatform.Invoke(() => vm.EmployeeGroups[1].IsChecked = true);
            await PhonePlatform.Run(() => vm.ConfirmMeetingCommand.ExecuteAsync());
            Assert.True(await AppStart.ScreenIs<MeetingsListPage>());
            Assert.True(await AppStart.AlertShown("Meeting Created | Meeting has been saved!"));
            // Single also proves the meeting was saved exactly once under the new title.
            var saved = (await Held()).Single(m => m.Title == "Forklift Refresher");
            Assert.Equal(("Dock 4", "O"), (saved.Location, saved.Status));
            // Groups are read back per meeting, with Selected as the string "1". Exactly one may
            // be selected, and it must be the group ticked at index 1.
            var groups = await PhonePlatform.Run(() => new RestService().GetUserGroups(saved.TrainingEventId));
            Assert.Equal("Office Staff", groups.Single(g => g.Selected == "1").Name);
        }
    }
}
