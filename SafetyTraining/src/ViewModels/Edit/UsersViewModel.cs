/*
 * Lets the user tick attendees for one training event. When the page appears, it loads the
 * attendance into _AllUsers and a separate snapshot, _AllUsersOrigin. It then fills DisplayedUsers
 * with up to Constants.MaximumShownUsers search matches and NonDisplayedUsers with the rest.
 * Checkbox changes edit the shared items in _AllUsers directly. SaveAttendance sends only the
 * items whose checked state differs from the snapshot, then retakes the snapshot and raises
 * UsersSaved.
 */
using Quararel.Xamarin.Models;
using SafetyTraining.Models;
using SafetyTraining.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Quararel.Xamarin.Services;

namespace SafetyTraining.ViewModels.Edit
{
    public class UsersViewModel : BaseViewModel
    {
        #region Private Members
        private readonly TrainingEvent _Meeting;
        private readonly IDialogService _DialogService;
        /// <summary>
        /// Master list; DisplayedUsers holds these same objects, so ticking a displayed item
        /// changes this list.
        /// </summary>
        private readonly List<CheckboxListItem> _AllUsers;

        /// <summary>
        /// Checked states as last loaded or saved, held in separate objects so that edits to
        /// _AllUsers leave it unchanged.
        /// </summary>
        private List<CheckboxListItem> _AllUsersOrigin;
        private string _UserSearchTerms;
        private string _DisplayedCountLabel;
        private string _SelectAllUsersCommandLabel;
        #endregion

        #region Properties
        public ObservableCollection<CheckboxListItem> NonDisplayedUsers { get; }
        public ObservableCollection<CheckboxListItem> DisplayedUsers { get; }
        /// <summary>
        /// Changes to this collection only refresh the select-all label; this class never reads its
        /// contents.
        /// </summary>
        public ObservableCollection<object> SelectedUsers { get; }

        public string UserSearchTerms
        {
            get
            {
                return this._UserSearchTerms;
            }
            set
            {
                this.SetProperty(ref this._UserSearchTerms, value);
            }
        }
        public string DisplayedCountLabel
        {
            get
            {
                return this._DisplayedCountLabel;
            }
            set
            {
                this.SetProperty(ref this._DisplayedCountLabel, value);
            }
        }

        public ICommand SelectAllUsersCommand { get; }
        public IAsyncCommand FilterUsersCommand { get; }
        public IAsyncCommand SaveAttendanceCommand { get; }

        public string SelectAllUsersCommandLabel
        {
            get
            {
                return this._SelectAllUsersCommandLabel;
            }
            set
            {
                this.SetProperty(ref this._SelectAllUsersCommandLabel, value);
            }
        }
        #endregion

        #region Events
        public event EventHandler<EventArgs> UsersSaved;
        #endregion

        #region Constructor
        /// <summary>
        /// The meeting supplies the TrainingEventId used for both loading and saving.
        /// </summary>
        public UsersViewModel(TrainingEvent meeting, IRoutingService routing, IVariables variables, IDialogService dialogService) : base(routing, variables)
        {
            this._Meeting = meeting;
            this._DialogService = dialogService;

            this._AllUsers = new List<CheckboxListItem>();
            this._AllUsersOrigin = new List<CheckboxListItem>();

            this.NonDisplayedUsers = new ObservableCollection<CheckboxListItem>();
            this.DisplayedUsers = new ObservableCollection<CheckboxListItem>();
            this.SelectedUsers = new ObservableCollection<object>();

            this.SelectedUsers.CollectionChanged += this.SelectedUsers_CollectionChanged;

            this.SelectAllUsersCommand = new Command(() => this.SelectAllUsers());
            this.FilterUsersCommand = new AsyncCommand(this.FilterUsers);
            this.SaveAttendanceCommand = new AsyncCommand(this.SaveAttendance);
        }
        #endregion

        #region Overrides

        protected override async Task OnPageAppearing()
        {
            using (this.ShowBusyWhileExecuting())
            {
                // Order matters: FilterUsers reads the _AllUsers that LoadUsers fills, and the
                // label reads the DisplayedUsers that FilterUsers fills.
                await this.LoadUsers();
                await this.FilterUsers();
                this.SetSelectAllUsersCommandLabel();
            }
        }
        #endregion

        #region Methods
        private async Task LoadUsers()
        {
            this._AllUsers.Clear();
            this._AllUsersOrigin.Clear();
            var users = await this.TryToGetUsersFromDataProvider();
            // Both lists are cleared first, so a failed or empty load leaves no users rather than
            // the previous ones.
            if (users == null || users.Count == 0) return;

            users.ForEach(x =>
            {
                // Value holds TrainingUserId as text, which SaveAttendance parses back with
                // int.Parse. Selected equal to 1 means checked and any other value means
                // unchecked. The "Last, First" label is what the search matches.
                this._AllUsers.Add(new CheckboxListItem
                {
                    Color = Quararel.Xamarin.Models.Enums.CheckboxColor.Green,
                    Label = x.LastName + ", " + x.FirstName,
                    Value = x.TrainingUserId.ToString(),
                    IsChecked = x.Selected == 1
                });
            });
            // Copies rather than the same objects, so later checkbox changes do not reach the
            // snapshot.
            this._AllUsersOrigin = this._AllUsers.Select(x => new CheckboxListItem
            {
                Value = x.Value,
                Label = x.Label,
                IsChecked = x.IsChecked
            }).ToList();
        }

        private Task FilterUsers()
        {
            using (this.ShowBusyWhileExecuting())
            {
                this.NonDisplayedUsers.Clear();
                this.DisplayedUsers.Clear();

                IEnumerable<CheckboxListItem> searchedList = this._AllUsers;
                if (!string.IsNullOrWhiteSpace(this.UserSearchTerms))
                {
                    // A case-insensitive substring match on the label, so "smi" matches "Smith,
                    // Ann".
                    searchedList = searchedList.Where(x => x.Label.IndexOf(this.UserSearchTerms, StringComparison.InvariantCultureIgnoreCase) >= 0);
                }

                foreach (var listItem in searchedList)
                {
                    // Only the first MaximumShownUsers matches, in _AllUsers order, are shown.
                    if (this.DisplayedUsers.Count < Constants.MaximumShownUsers)
                    {
                        this.DisplayedUsers.Add(listItem);
                    }
                }
                // Displayed items are the same objects as in _AllUsers, so they are excluded; the
                // hidden list holds both the users filtered out by the search and the matches past
                // the cap.
                var hiddenUsers = this._AllUsers.Except(this.DisplayedUsers, new UserListItemComparer()).ToList();
                foreach (var listItem in hiddenUsers)
                {
                    this.NonDisplayedUsers.Add(listItem);
                }

                // If the cap were 50: 30 matches give "Showing 30 of 30 Employees", while 120
                // users with no search give "Showing 50 of 120". Once the cap is reached, the
                // total is all users, not only matches.
                if (this.DisplayedUsers.Count < Constants.MaximumShownUsers)
                {
                    this.DisplayedCountLabel = $"Showing {this.DisplayedUsers.Count} of {this.DisplayedUsers.Count} Employees";
                }
                else
                {
                    this.DisplayedCountLabel = $"Showing {this.DisplayedUsers.Count} of {this._AllUsers.Count} Employees";
                }
            }

            return Task.CompletedTask;
        }

        private void SetSelectAllUsersCommandLabel()
        {
            // Depends only on displayed items: if any is checked the button offers to unselect.
            this.SelectAllUsersCommandLabel = this.DisplayedUsers.Any(x => x.IsChecked) ? "Unselect All" : "Select All";
        }

        private void SelectAllUsers()
        {
            // Toggles: if any displayed item is checked, every displayed item is unchecked;
            // otherwise all are checked. Hidden users are left unchanged.
            bool allShouldBeSelected = !this.DisplayedUsers.Any(x => x.IsChecked);

            this.DisplayedUsers.ForEach(x =>
            {
                x.IsChecked = allShouldBeSelected;
            });
        }

        private async Task SaveAttendance()
        {
            using (this.ShowBusyWhileExecuting())
            {
                // Keeps the users whose checked state differs from the snapshot. A user unchecked
                // when loaded and now checked is sent with Selected 1; unchanged users are not
                // sent.
                var users = this._AllUsers.Except(this._AllUsersOrigin, new UserListItemComparer()).Select(x => new EventUser
                {
                    TrainingUserId = int.Parse(x.Value),
                    Selected = x.IsChecked ? 1 : 0
                }).ToList();

                if (await this.TryToSaveAttendanceToDataProvider(users))
                {
                    //Need to create new list so that the events don't cross reference
                    this._AllUsersOrigin = this._AllUsers.Select(x => new CheckboxListItem
                    {
                        Value = x.Value,
                        Label = x.Label,
                        IsChecked = x.IsChecked
                    }).ToList();
                    // Because the snapshot was just retaken, saving again without changes sends an
                    // empty list.
                    await this._DialogService.DisplayAlert(string.Empty, "Attendance has been saved!", "OK");
                    this.UsersSaved?.Invoke(this, new EventArgs());
                }
                else
                {
                    // The snapshot is kept on failure, so the next save sends the same changes
                    // again.
                    await this._DialogService.DisplayAlert("Error Saving", "The attendance cannot be saved right now. Please try again later.", "OK");
                }
            }
        }

        private void SelectedUsers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.SetSelectAllUsersCommandLabel();
        }

        /// <summary>
        /// Any exception is reported and becomes null, which LoadUsers treats as an event with no users.
        /// </summary>
        private async Task<List<EventUser>> TryToGetUsersFromDataProvider()
        {
            try
            {
                return await DataProvider.GetAttendance(this._Meeting.TrainingEventId);
            }
            catch
            {
                await this._DialogService.DisplayAlert("Error", "The attendees cannot be loaded right now. Please try again later.", "OK");
                return null;
            }
        }

        /// <summary>
        /// Any exception counts as a failed save, which SaveAttendance reports.
        /// </summary>
        private async Task<bool> TryToSaveAttendanceToDataProvider(List<EventUser> users)
        {
            try
            {
                // A false result from Save leads to the same error alert in SaveAttendance as an
                // exception.
                return await DataProvider.Save(this._Meeting.TrainingEventId, users);
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
