/*
 * Drives the Manage Employees and Training Tracking view models against the training service,
 * reseeded first so that counts and event ids come from its seed data. Properties are set inside
 * PhonePlatform.Invoke and commands run through PhonePlatform.Run, so both happen on the app's
 * main thread. Loads that finish later are awaited with WaitUntil, not read at once. Confirmations
 * are answered in advance through PhonePlatform.Answers. Drop-downs are worked through their inner
 * controls, the way a tap would work them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Quararel.Xamarin.Controls;
using SafetyTraining.Host;
using SafetyTraining.ViewModels;
using SafetyTraining.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SafetyTraining.Tests
{
    public class EmployeeTests
    {
        /// <summary>
        /// Flattens the list into "First Last Groups" entries joined by ";". A test can then
        /// compare the whole list with Equal or check one entry with Contains.
        /// </summary>
        static string Names(ManageUsersViewModel vm) => PhonePlatform.Invoke(() => string.Join(";", vm.Users.Select(u => $"{u.FirstName} {u.LastName} {u.UserGroups}")));

        [Fact]
        public async Task ManageEmployeesSearchesAddsEditsAndDeletesOnTheService()
        {
            AppStart.ReseedService();
            await AppStart.StartSignedIn();
            var vm = await AppStart.Open<ManageUsersViewModel>("//manageusers");
            // The list fills in after the page opens, so the count of 8 seeded employees is waited
            // for.
            Assert.True(await PhonePlatform.WaitUntil(() => vm.Users.Count == 8));

            PhonePlatform.Invoke(() => vm.SearchTerm = "diaz");
            await PhonePlatform.Run(() => vm.SearchCommand.ExecuteAsync());
            // The term "diaz" finds the employee whose last name is "Diaz", so the search ignores
            // case. The result is exactly one entry, in group 1.
            Assert.Equal("Bianca Diaz 1", Names(vm));
            PhonePlatform.Invoke(() => vm.SearchTerm = "");
            // No search command runs after the term is cleared; the test waits for the full list
            // of 8 to come back anyway.
            Assert.True(await PhonePlatform.WaitUntil(() => vm.Users.Count == 8));

            // A new employee starts with the first group ticked; no name and no group are refused.
            await PhonePlatform.Run(() => vm.AddUserCommand.ExecuteAsync());
            // An editor for a new employee opens with all three groups listed.
            Assert.True(await PhonePlatform.WaitUntil(() => vm.IsEditing && vm.UserGroups.Count == 3));
            Assert.Equal(new[] { true, false, false }, PhonePlatform.Invoke(() => vm.UserGroups.Select(g => g.IsChecked).ToArray()));
            // Unticking the one ticked group leaves no name and no group, so a single save brings
            // up all three refusals together.
            PhonePlatform.Invoke(() => vm.UserGroups[0].IsChecked = false);
            await PhonePlatform.Run(() => vm.SaveCommand.ExecuteAsync());
            // The three refusals are joined with "\n" under one "Missing Information" title.
            Assert.True(await AppStart.AlertShown("Missing Information | Please enter a first name.\nPlease enter a last name.\nPlease select at least one group."));
            // The second group is ticked, so the new employee's groups read "2".
            PhonePlatform.Invoke(() => { vm.SelectedUserFirstName = "Gina"; vm.SelectedUserLastName = "Lopez"; vm.UserGroups[1].IsChecked = true; });
            await PhonePlatform.Run(() => vm.SaveCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("The user has been saved!"));
            Assert.Contains("Gina Lopez 2", Names(vm));
            // After a successful save the editor closes.
            Assert.False(vm.IsEditing);

            // Editing shows the stored groups and saves the changed ones.
            PhonePlatform.Invoke(() => vm.SelectedUser = vm.Users.First(u => u.FirstName == "Carl"));
            Assert.True(await PhonePlatform.WaitUntil(() => vm.IsEditing && vm.UserGroups.Count == 3));
            // The seeded employee picked here is stored in groups 1 and 2, and the editor shows
            // those two ticked.
            Assert.Equal(new[] { true, true, false }, PhonePlatform.Invoke(() => vm.UserGroups.Select(g => g.IsChecked).ToArray()));
            // Renames the employee and moves the first group to the third, so the saved groups
            // read "2,3".
            PhonePlatform.Invoke(() => { vm.SelectedUserFirstName = "Carlos"; vm.UserGroups[0].IsChecked = false; vm.UserGroups[2].IsChecked = true; });
            await PhonePlatform.Run(() => vm.SaveCommand.ExecuteAsync());
            Assert.Contains("Carlos Nguyen 2,3", Names(vm));

            // Delete asks first; "No" keeps the employee.
            PhonePlatform.Invoke(() => vm.SelectedUser = vm.Users.First(u => u.FirstName == "Carlos"));
            Assert.True(await PhonePlatform.WaitUntil(() => vm.IsEditing));
            // The queued false answers the delete confirmation with "No", so the editor stays open
            // and the employee is kept.
            PhonePlatform.Answers.Enqueue(false);
            await PhonePlatform.Run(() => vm.DeleteCommand.ExecuteAsync());
            Assert.True(vm.IsEditing);
            // This time no answer is queued, and the delete goes through, as the next asserts
            // show.
            await PhonePlatform.Run(() => vm.DeleteCommand.ExecuteAsync());
            Assert.True(await AppStart.AlertShown("The user has been deleted!"));
            Assert.DoesNotContain("Carlos", Names(vm));
            // Back to 8: one employee added and one deleted.
            Assert.Equal(8, vm.Users.Count);
        }

        /// <summary>Taps the drop-down's arrow, then the item with the text, as a person would.</summary>
        static void Choose(DropDownList list, string text) => PhonePlatform.Invoke(() =>
        {
            ((IButtonController)list.FindByName<ImageButton>("DownImageButton")).SendClicked();
            // The arrow's click opens the list. Picking an item closes the list again and writes
            // the item's text into the entry. All of this is checked inside one main-thread call.
            Assert.True(list.IsListVisible);
            // Setting the inner ListView's SelectedItem stands in for a tap on the row whose
            // DropDownListItem has that Text.
            list.FindByName<ListView>("ItemsListView").SelectedItem = list.ItemsSource.Cast<Quararel.Xamarin.Models.DropDownListItem>().First(i => i.Text == text);
            Assert.False(list.IsListVisible);
            Assert.Equal(text, list.FindByName<Entry>("SelectedValueEntry").Text);
        });

        [Fact]
        public async Task TrainingTrackingSearchesByTextEmployeeAndGroupListsAttendeesAndOpensTheTalk()
        {
            AppStart.ReseedService();
            await AppStart.StartSignedIn();
            var vm = await AppStart.Open<TrainingTrackingViewModel>("//employeetraining");
            // Waits until both drop-downs have their items: the employees and the groups.
            Assert.True(await PhonePlatform.WaitUntil(() => vm.Employees.Count == 9 && vm.EmployeeGroups.Count == 4));
            // The drop-downs are taken in tree order; the first is the employee list and the
            // second the group list.
            var lists = PhonePlatform.Invoke(() => AppStart.All(AppStart.CurrentPage()).OfType<DropDownList>().ToList());
            async Task<string> Search()
            {
                await PhonePlatform.Run(() => vm.SearchCommand.ExecuteAsync());
                // Gives the result as comma-joined TrainingEventIds, so "102" means exactly one
                // meeting, the one with id 102.
                return PhonePlatform.Invoke(() => string.Join(",", vm.SearchResults.Select(m => m.TrainingEventId)));
            }

            PhonePlatform.Invoke(() => vm.SearchTerms = "harness");
            Assert.Equal("102", await Search());
            // The text term is cleared, so the next searches filter by employee and group alone.
            PhonePlatform.Invoke(() => vm.SearchTerms = "");
            Choose(lists[0], "Moore, Alex");
            // Choosing an employee sets SelectedEmployee to that item, whose Value is the employee
            // id "10".
            Assert.Equal("10", vm.SelectedEmployee.Value);
            Assert.Equal("102", await Search());
            // "All Employees" lifts the employee filter, so the search after it is narrowed by the
            // group alone and finds meeting 103.
            Choose(lists[0], "All Employees");
            Choose(lists[1], "Office Staff");
            Assert.Equal("103", await Search());

            var meeting = PhonePlatform.Invoke(() => vm.SearchResults[0]);
            await PhonePlatform.Run(() => vm.ShowEmployeeListCommand.ExecuteAsync(meeting));
            // The attendee alert shows the meeting title, then one "Last, First" line per
            // attendee, sorted by last name.
            Assert.True(await AppStart.AlertShown("Hard Hats and Eye Protection | Kim, Fay\nNguyen, Carl\nPatel, Dora"));
            await PhonePlatform.Run(() => vm.OpenAttachmentUrlCommand.ExecuteAsync(meeting));
            // The Launcher stub records every address it is handed. Single requires exactly one:
            // the service address, then files/, then the attachment's file name.
            Assert.Equal(AppStart.ServerUrl + "files/tbt_3_en.pdf", Launcher.Opened.Single().ToString());
        }
    }
}
