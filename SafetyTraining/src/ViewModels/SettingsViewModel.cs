/*
 * Drives the settings page's offline support. The Download tab wipes the device's local meeting
 * data and fetches the scheduled meetings again, and the Sync tab lists the kept meetings and
 * uploads the chosen one. Each operation builds a fresh SynchronizingService whose progress events
 * write to BusyMessage while the busy scope is open. Each is wrapped so that a failure becomes
 * false or null for the user alert. The Meetings list is rebuilt from the SQLite file when the
 * page appears, after a download, and when the user leaves the Download tab.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SafetyTraining.Models;
using SafetyTraining.Services;
using Quararel.Xamarin.Models;
using Quararel.Xamarin.Services;
using Splat;
using Xamarin.CommunityToolkit.ObjectModel;

namespace SafetyTraining.ViewModels
{
    /// <summary>
    /// The settings page's Download and Sync tabs: Download replaces the meetings kept on this
    /// device with the scheduled ones from the service; Sync uploads one kept meeting. Each step of
    /// SynchronizingService is shown as the busy message.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        private readonly IDialogService _DialogService;
        private readonly IFileManager _FileManager;

        private string _BusyMessage;
        private bool _IsDownloadTabSelected;
        /// <summary>
        /// Set to null whenever LoadMeetings rebuilds the list, so a sync needs a fresh choice
        /// after each reload.
        /// </summary>
        private DropDownListItem _SelectedMeeting;

        public string BusyMessage
        {
            get => _BusyMessage;
            set => SetProperty(ref _BusyMessage, value);
        }

        public bool IsDownloadTabSelected
        {
            get => _IsDownloadTabSelected;
            set => SetProperty(ref _IsDownloadTabSelected, value);
        }

        /// <summary>
        /// The meetings kept on this device; Value is the meeting's id.
        /// </summary>
        public ObservableCollection<DropDownListItem> Meetings { get; }

        public DropDownListItem SelectedMeeting
        {
            get => _SelectedMeeting;
            set => SetProperty(ref _SelectedMeeting, value);
        }

        public IAsyncCommand SaveMeetingsOfflineCommand { get; }
        public IAsyncCommand SyncMeetingCommand { get; }

        public SettingsViewModel(IRoutingService routing, IVariables variables, IDialogService dialogService, IFileManager fileManager)
            : base(routing, variables)
        {
            _DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
            _FileManager = fileManager ?? Locator.Current.GetService<IFileManager>();

            Meetings = new ObservableCollection<DropDownListItem>();

            SaveMeetingsOfflineCommand = new AsyncCommand(SaveMeetingsOffline);
            SyncMeetingCommand = new AsyncCommand(SyncMeeting);
        }

        public SettingsViewModel() : this(null, null, null, null)
        { }

        /// <summary>
        /// Each appearance reloads the list from the database.
        /// </summary>
        protected override Task OnPageAppearing() => LoadMeetings();

        /// <summary>
        /// Leaving the Download tab refreshes the Sync list, so freshly saved meetings show there.
        /// </summary>
        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            // Only the tab flag turning false triggers a reload; other properties, including
            // SelectedMeeting being reset inside LoadMeetings, just pass through the base call.
            if (propertyName == nameof(IsDownloadTabSelected) && !IsDownloadTabSelected)
            {
                await LoadMeetings();
            }
        }

        private async Task LoadMeetings()
        {
            Meetings.Clear();
            SelectedMeeting = null;

            var meetings = await TryToGetMeetingsFromDatabase();
            // A failed read gives null, which leaves the list empty; Value holds the id as text,
            // e.g. 42 becomes "42".
            meetings?.ForEach(x => Meetings.Add(new DropDownListItem { Text = x.Title, Detail = x.MeetingDate, Value = x.TrainingEventId.ToString() }));
        }

        private async Task SaveMeetingsOffline()
        {
            bool success;
            using (ShowBusyWhileExecuting())
            {
                success = await TryToSaveMeetingsOffline();
                // Cleared inside the busy scope, so the last progress text does not stay in
                // BusyMessage.
                BusyMessage = string.Empty;
            }

            // The reload and the result alert come after the busy scope, and the list is rebuilt
            // whether or not the download succeeded.
            await LoadMeetings();
            await _DialogService.DisplayAlert("Save Meetings Offline", success ? "Your scheduled meetings have been saved to this device." : "The meetings cannot be saved offline right now. Please try again later.", "OK");
        }

        private async Task SyncMeeting()
        {
            if (SelectedMeeting is null)
            {
                await _DialogService.DisplayAlert("Sync Training", "Please select a meeting to sync.", "OK");
                return;
            }

            bool success;
            using (ShowBusyWhileExecuting())
            {
                // The Value parsed here was written from an int id by LoadMeetings, e.g. "42" back
                // to 42.
                success = await TryToUploadMeeting(int.Parse(SelectedMeeting.Value));
                BusyMessage = string.Empty;
            }

            await _DialogService.DisplayAlert("Sync Training", success ? $"'{SelectedMeeting.Text}' has been synced to the cloud." : "The meeting cannot be synced right now. Please try again later.", "OK");
        }

        private SynchronizingService CreateSynchronizingService()
        {
            // A new database wrapper and a RestService built from Variables are created on each
            // call; the Progress handler copies each step's message into BusyMessage.
            var service = new SynchronizingService(new SqliteDatabase(App.GetDatabaseFilePath()), new RestService(Variables), _FileManager);
            service.Progress += (sender, e) => BusyMessage = e.Message;
            return service;
        }

        /// <summary>
        /// Local data is cleared first, so meetings not yet synced are lost.
        /// </summary>
        private async Task<bool> TryToSaveMeetingsOffline()
        {
            try
            {
                var service = CreateSynchronizingService();
                await service.ClearAllLocalData();
                await service.DownloadScheduledMeetings();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private async Task<bool> TryToUploadMeeting(int trainingEventId)
        {
            try
            {
                // The service's own result is returned; only an exception is turned into false
                // here.
                return await CreateSynchronizingService().UploadMeeting(trainingEventId);
            }
            catch
            {
                return false;
            }
        }

        private async Task<List<TrainingEvent>> TryToGetMeetingsFromDatabase()
        {
            try
            {
                return await new SqliteDatabase(App.GetDatabaseFilePath()).GetTrainingEvents(true);
            }
            catch
            {
                return null;
            }
        }
    }
}
