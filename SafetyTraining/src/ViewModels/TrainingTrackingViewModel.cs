/*
 * Backs the training-tracking search page. On appearing, it fills the employee and group pickers
 * from the REST service in parallel, each headed by an "All" entry. SearchCommand then sends the
 * search text and the two picked ids and replaces SearchResults with the answer. Each result can
 * ask for its attendee list, shown in an alert, or open its attachment address in the system
 * launcher. Every REST call goes through a TryTo wrapper that turns any exception into null, so a
 * failed call shows as an empty list or an error alert.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SafetyTraining.Models;
using SafetyTraining.Services;
using Quararel.Xamarin.Models;
using Quararel.Xamarin.Services;
using Splat;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace SafetyTraining.ViewModels
{
    /// <summary>
    /// Searches past meetings by training text, employee and group; each result can list its
    /// attendees and open its training PDF. An id of "0" in the drop-downs means any.
    /// </summary>
    public class TrainingTrackingViewModel : BaseViewModel
    {
        private readonly IRestService _RestService;
        private readonly IDialogService _DialogService;

        private string _SearchTerms;
        private DropDownListItem _SelectedEmployee;
        private DropDownListItem _SelectedEmployeeGroup;
        private TrainingEvent _SelectedSearchResult;
        private bool _TrainingEventHasAttachment;

        public string SearchTerms
        {
            get => _SearchTerms;
            set => SetProperty(ref _SearchTerms, value);
        }

        public ObservableCollection<DropDownListItem> Employees { get; }
        public ObservableCollection<DropDownListItem> EmployeeGroups { get; }
        public ObservableCollection<TrainingEvent> SearchResults { get; }

        public DropDownListItem SelectedEmployee
        {
            get => _SelectedEmployee;
            set => SetProperty(ref _SelectedEmployee, value);
        }

        public DropDownListItem SelectedEmployeeGroup
        {
            get => _SelectedEmployeeGroup;
            set => SetProperty(ref _SelectedEmployeeGroup, value);
        }

        public TrainingEvent SelectedSearchResult
        {
            get => _SelectedSearchResult;
            set => SetProperty(ref _SelectedSearchResult, value);
        }

        /// <summary>
        /// True when any result has a training PDF, which shows the open buttons.
        /// </summary>
        public bool TrainingEventHasAttachment
        {
            get => _TrainingEventHasAttachment;
            set => SetProperty(ref _TrainingEventHasAttachment, value);
        }

        public IAsyncCommand SearchCommand { get; }
        public IAsyncCommand<TrainingEvent> ShowEmployeeListCommand { get; }
        public IAsyncCommand<TrainingEvent> OpenAttachmentUrlCommand { get; }

        public TrainingTrackingViewModel(IRoutingService routing, IVariables variables, IRestService restService, IDialogService dialogService)
            : base(routing, variables)
        {
            _RestService = restService ?? Locator.Current.GetService<IRestService>();
            _DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

            Employees = new ObservableCollection<DropDownListItem>();
            EmployeeGroups = new ObservableCollection<DropDownListItem>();
            SearchResults = new ObservableCollection<TrainingEvent>();

            SearchCommand = new AsyncCommand(Search);
            ShowEmployeeListCommand = new AsyncCommand<TrainingEvent>(ShowEmployeeList);
            OpenAttachmentUrlCommand = new AsyncCommand<TrainingEvent>(OpenAttachmentUrl);
        }

        public TrainingTrackingViewModel() : this(null, null, null, null)
        { }

        protected override async Task OnPageAppearing()
        {
            using (ShowBusyWhileExecuting())
            {
                // Both loads run concurrently, each touching only its own collection, and the busy
                // scope stays open until both finish.
                await Task.WhenAll(LoadEmployees(), LoadEmployeeGroups());
            }
        }

        /// <summary>
        /// Loaded once per view model; a failed or empty fetch leaves only "All Employees" and
        /// tries again on the next appearance.
        /// </summary>
        private async Task LoadEmployees()
        {
            // More than the single "All" entry means an earlier fetch added names, so the list and
            // its current selection are kept.
            if (Employees.Count > 1)
                return;

            Employees.Clear();
            Employees.Add(new DropDownListItem { Text = "All Employees", Value = "0" });
            // The "All" entry is selected before the fetch, so a search made right away still
            // sends 0.
            SelectedEmployee = Employees[0];

            var users = await TryToGetUsersFromRestService();
            // Each entry shows "LastName, FirstName"; a null result adds nothing, leaving only
            // "All Employees".
            users?.ForEach(x => Employees.Add(new DropDownListItem { Text = x.LastName + ", " + x.FirstName, Value = x.TrainingUserId }));
        }

        private async Task LoadEmployeeGroups()
        {
            if (EmployeeGroups.Count > 1)
                return;

            EmployeeGroups.Clear();
            EmployeeGroups.Add(new DropDownListItem { Text = "All Groups", Value = "0" });
            SelectedEmployeeGroup = EmployeeGroups[0];

            var groups = await TryToGetUserGroupsFromRestService();
            // GroupId is stored as text and parsed back into an int by Search.
            groups?.ForEach(x => EmployeeGroups.Add(new DropDownListItem { Text = x.Name, Value = x.GroupId.ToString() }));
        }

        private async Task Search()
        {
            using (ShowBusyWhileExecuting())
            {
                // Results are cleared first, so a failed search leaves an empty list and sets the
                // attachment flag to false.
                SearchResults.Clear();

                // A null selection or a non-numeric Value leaves the id at 0, the same as the
                // "All" entries send.
                int.TryParse(SelectedEmployee?.Value, out int trainingUserId);
                int.TryParse(SelectedEmployeeGroup?.Value, out int trainingUserGroupId);

                var meetings = await TryToGetTrainingEventsFromRestService(trainingUserId, trainingUserGroupId);
                meetings?.ForEach(x => SearchResults.Add(x));

                TrainingEventHasAttachment = SearchResults.Any(x => !string.IsNullOrWhiteSpace(x.FileName));
            }
        }

        /// <summary>
        /// Lists the attendees marked as present, one "Last, First" per line.
        /// </summary>
        private async Task ShowEmployeeList(TrainingEvent meeting)
        {
            // A null parameter, such as a command fired without a bound item, does nothing.
            if (meeting is null)
                return;

            List<EventUser> attendance;
            // The busy scope covers only the fetch, so either alert below is shown after it has
            // closed.
            using (ShowBusyWhileExecuting())
            {
                attendance = await TryToGetAttendanceFromRestService(meeting.TrainingEventId);
            }

            // Null means the call failed; an empty list instead falls through to the "No
            // employees" message.
            if (attendance is null)
            {
                await _DialogService.DisplayAlert("Error", "The attendees cannot be loaded right now. Please try again later.", "OK");
                return;
            }

            // Names keep the order the service returned; entries with any Selected value other
            // than 1 are left out.
            var names = attendance.Where(x => x.Selected == 1).Select(x => x.LastName + ", " + x.FirstName).ToList();
            await _DialogService.DisplayAlert(meeting.Title, names.Count > 0 ? string.Join(Environment.NewLine, names) : "No employees attended this meeting.", "OK");
        }

        /// <summary>
        /// Opens the meeting's training PDF at the address the service gives.
        /// </summary>
        private async Task OpenAttachmentUrl(TrainingEvent meeting)
        {
            // Covers both a null meeting and one with no attachment address.
            if (string.IsNullOrWhiteSpace(meeting?.FileName))
            {
                await _DialogService.DisplayAlert(string.Empty, "This meeting has no training material attached.", "OK");
                return;
            }

            try
            {
                // FileName is used as an absolute address. new Uri throws for a relative or
                // malformed one, and that exception is caught below together with any launcher
                // failure, giving the same alert.
                await Launcher.OpenAsync(new Uri(meeting.FileName));
            }
            catch
            {
                await _DialogService.DisplayAlert(string.Empty, "The training material cannot be opened on this device.", "OK");
            }
        }

        private async Task<List<TrainingUser>> TryToGetUsersFromRestService()
        {
            try
            {
                // Any exception becomes null, which LoadEmployees treats as no names, so it
                // fetches again on the next appearance.
                return await _RestService.GetAllUsers();
            }
            catch
            {
                return null;
            }
        }

        private async Task<List<UserGroup>> TryToGetUserGroupsFromRestService()
        {
            try
            {
                return await _RestService.GetAllUserGroups();
            }
            catch
            {
                return null;
            }
        }

        private async Task<List<TrainingEvent>> TryToGetTrainingEventsFromRestService(int trainingUserId, int trainingUserGroupId)
        {
            try
            {
                // Null search text is sent as an empty string, so a search with no text still runs
                // with just the two ids.
                return await _RestService.GetTrainingEvents(SearchTerms ?? string.Empty, trainingUserId, trainingUserGroupId);
            }
            catch
            {
                return null;
            }
        }

        private async Task<List<EventUser>> TryToGetAttendanceFromRestService(int trainingEventId)
        {
            try
            {
                return await _RestService.GetAttendance(trainingEventId);
            }
            catch
            {
                return null;
            }
        }
    }
}
