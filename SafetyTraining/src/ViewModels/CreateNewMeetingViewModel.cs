/*
 * Drives a multi-step screen for creating a meeting. The user picks a talk either by browsing
 * source then category or by searching, previews its PDF, then fills in and confirms a meeting
 * form. A private state enum and SetState decide which of five panels is visible. Property-change
 * notifications on the selections advance the flow, and OnBackButton steps it back one panel at a
 * time. SetState and Search store the current industry id, category id and search terms, which
 * LoadToolBoxTalks sends to the data provider. Every data-provider call goes through a TryTo
 * wrapper that turns any exception into null or false, so a failed load leaves its list empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SafetyTraining.Models;
using SafetyTraining.Services;
using Splat;
using Quararel.Xamarin.Models;
using Quararel.Xamarin.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace SafetyTraining.ViewModels
{
    /// <summary>
    /// Sets the busy flag to true through the given setter on construction and to false on Dispose.
    /// A using declaration therefore keeps it true for the rest of the enclosing block, including
    /// when that block throws or returns early.
    /// </summary>
    public class IsBusyDisposable : IDisposable
    {
        private readonly Action<bool> _BusySetter;
        public IsBusyDisposable(Action<bool> busySetter)
        {
            _BusySetter = busySetter;
            _BusySetter.Invoke(true);
        }

        public void Dispose()
        {
            _BusySetter.Invoke(false);
        }
    }

    public class CreateNewMeetingViewModel : BaseViewModel
    {
        private string _SearchTerms;
        private Industry _SelectedSource;
        private Category _SelectedCategory;
        private ToolBoxTalk _SelectedToolBoxTalk;
        /// <summary>
        /// Local path of the downloaded preview, or empty while nothing is loaded.
        /// </summary>
        private string _PdfFileToShow;
        /// <summary>
        /// Industry filter for the talk query, 0 while no source is chosen. SetState(Category)
        /// fills it from SelectedSource, and Search and SetState(SearchAndSource) reset it.
        /// </summary>
        private int _CurrentIndustryId;
        /// <summary>
        /// Category filter for the talk query. SetState(ToolboxTalk) copies it from
        /// SelectedCategory, or uses 0 when none is selected.
        /// </summary>
        private int _CurrentCategoryId;
        private bool _IsSourcesShown;
        private bool _IsCategoriesShown;
        private bool _IsToolboxTalksShown;
        private bool _IsPreviewShown;
        /// <summary>
        /// True only when the selected talk has a non-blank SecondLanguage; set in
        /// SelectedToolBoxTalkChanged.
        /// </summary>
        private bool _CanChooseLanguage;
        private bool _IsConfirmationShown;
        private RadioButtonListItem _SelectedLanguage;
        /// <summary>
        /// Fields behind the confirmation form; CreateMeeting prefills them and ConfirmMeeting
        /// sends them to the data provider.
        /// </summary>
        private string _NewTitle;
        private string _NewDescription;
        private DateTime _NewDate;
        private string _NewLocation;
        private string _NewProject;
        private string _NewNotes;

        public string SearchTerms
        {
            get => _SearchTerms;
            set => SetProperty(ref _SearchTerms, value);
        }

        public ObservableCollection<Industry> Sources { get; }
        public ObservableCollection<Category> Categories { get; }
        public ObservableCollection<ToolBoxTalk> ToolBoxTalks { get; }

        public Industry SelectedSource
        {
            get => _SelectedSource;
            set => SetProperty(ref _SelectedSource, value);
        }

        public Category SelectedCategory
        {
            get => _SelectedCategory;
            set => SetProperty(ref _SelectedCategory, value);
        }

        public ToolBoxTalk SelectedToolBoxTalk
        {
            get => _SelectedToolBoxTalk;
            set => SetProperty(ref _SelectedToolBoxTalk, value);
        }

        public string PdfFileToShow
        {
            get => _PdfFileToShow;
            set => SetProperty(ref _PdfFileToShow, value);
        }

        public bool IsSourcesShown
        {
            get => _IsSourcesShown;
            set => SetProperty(ref _IsSourcesShown, value);
        }

        public bool IsCategoriesShown
        {
            get => _IsCategoriesShown;
            set => SetProperty(ref _IsCategoriesShown, value);
        }

        public bool IsToolboxTalksShown
        {
            get => _IsToolboxTalksShown;
            set => SetProperty(ref _IsToolboxTalksShown, value);
        }

        public bool IsPreviewShown
        {
            get => _IsPreviewShown;
            set => SetProperty(ref _IsPreviewShown, value);
        }

        public bool CanChooseLanguage
        {
            get => _CanChooseLanguage;
            set => SetProperty(ref _CanChooseLanguage, value);
        }

        public bool IsConfirmationShown
        {
            get => _IsConfirmationShown;
            set => SetProperty(ref _IsConfirmationShown, value);
        }

        public ObservableCollection<RadioButtonListItem> Languages { get; }
        /// <summary>
        /// One checkbox per user group, with the group id as text in Value; ConfirmMeeting sends
        /// the Values of the checked boxes.
        /// </summary>
        public ObservableCollection<CheckboxListItem> EmployeeGroups { get; }

        public RadioButtonListItem SelectedLanguage
        {
            get => _SelectedLanguage;
            set => SetProperty(ref _SelectedLanguage, value);
        }

        public string NewTitle
        {
            get => _NewTitle;
            set => SetProperty(ref _NewTitle, value);
        }

        public string NewDescription
        {
            get => _NewDescription;
            set => SetProperty(ref _NewDescription, value);
        }

        public DateTime NewDate
        {
            get => _NewDate;
            set => SetProperty(ref _NewDate, value);
        }

        public string NewLocation
        {
            get => _NewLocation;
            set => SetProperty(ref _NewLocation, value);
        }

        public string NewProject
        {
            get => _NewProject;
            set => SetProperty(ref _NewProject, value);
        }

        public string NewNotes
        {
            get => _NewNotes;
            set => SetProperty(ref _NewNotes, value);
        }

        public IAsyncCommand SearchCommand { get; }
        public IAsyncCommand EmailSupportCommand { get; }
        public IAsyncCommand CreateMeetingCommand { get; }
        public IAsyncCommand ConfirmMeetingCommand { get; }

        private readonly IDialogService _DialogService;
        private readonly IFileManager _FileManager;

        /// <summary>
        /// The search that the current talk list came from, passed to GetToolBoxTalks. It stays
        /// empty while browsing by source and category.
        /// </summary>
        private string _CurrentSearchTerms = string.Empty;

        public CreateNewMeetingViewModel(
            IRoutingService routing,
            IVariables variables,
            IDialogService dialogService,
            IFileManager fileManager) : base(routing, variables)
        {
            SearchCommand = new AsyncCommand(Search);
            EmailSupportCommand = new AsyncCommand(EmailSupport);
            CreateMeetingCommand = new AsyncCommand(CreateMeeting);
            ConfirmMeetingCommand = new AsyncCommand(ConfirmMeeting);

            Sources = new ObservableCollection<Industry>();
            Categories = new ObservableCollection<Category>();
            ToolBoxTalks = new ObservableCollection<ToolBoxTalk>();
            // Order matters: the first entry becomes the default SelectedLanguage below. Each
            // Value is compared with a talk's lowercased SecondLanguage when choosing which file
            // to preview.
            Languages = new ObservableCollection<RadioButtonListItem>
            {
                new RadioButtonListItem
                {
                    Value = "en",
                    Label = "EN"
                },
                new RadioButtonListItem
                {
                    Value = "es",
                    Label = "ES"
                }
            };
            EmployeeGroups = new ObservableCollection<CheckboxListItem>();

            SelectedLanguage = Languages[0];

            // When a service is not passed in, as with the parameterless constructor, it is
            // resolved from the Splat locator, so it must be registered there.
            _DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
            _FileManager = fileManager ?? Locator.Current.GetService<IFileManager>();
        }

        public CreateNewMeetingViewModel() : this(null, null, null, null)
        {
        }

        protected override async Task OnPageAppearing()
        {
            using var busy = ShowBusyWhileExecuting();

            // Both loads run at once, and each skips its fetch when its list is already filled.
            // Only the first appearance, or one after a failed load, reaches the data provider.
            await Task.WhenAll(LoadSources(), LoadEmployeeGroups());

            // Every appearance returns to the first panel with an empty search box.
            SearchTerms = string.Empty;
            SetState(CreateNewState.SearchAndSource);
        }

        /// <summary>
        /// Selection changes drive the forward flow: a non-null source, category or talk advances
        /// to the next panel and loads its data. Null is ignored so OnBackButton can clear a
        /// selection without moving forward again. A language change reloads the preview for
        /// whatever talk is selected. Because this is async void, its awaits finish after the
        /// setter has returned.
        /// </summary>
        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(SelectedSource) && SelectedSource != null)
                await SelectedSourceChanged();
            if (propertyName == nameof(SelectedCategory) && SelectedCategory != null)
                await SelectedCategoryChanged();
            if (propertyName == nameof(SelectedToolBoxTalk) && SelectedToolBoxTalk != null)
                await SelectedToolBoxTalkChanged();
            if (propertyName == nameof(SelectedLanguage))
                await SelectedToolBoxTalkChanged();
        }

        /// <summary>
        /// The checks run in panel order, earliest first, and each sees any switch an earlier one
        /// made, so one press moves back exactly one step. For example, from the preview
        /// SetState(ToolboxTalk) turns on IsToolboxTalksShown, but the talk-list checks have
        /// already run. Reordering them would let one press cascade through several panels.
        /// </summary>
        protected override async Task OnBackButton(object source)
        {
            // On the first panel the press is passed to the base handler and the panel flags are
            // left as they are.
            if (IsSourcesShown)
                await base.OnBackButton(source);

            if (IsCategoriesShown)
            {
                // Clearing the source matters because the talk-list back logic reads a null
                // SelectedSource as a list that came from a search.
                SelectedSource = null;
                SetState(CreateNewState.SearchAndSource);
            }

            // A talk list that came from a search goes back to the search screen. A list that came
            // from browsing, which has a source, goes back to its categories.
            if (IsToolboxTalksShown && SelectedSource != null)
            {
                SelectedCategory = null;
                SetState(CreateNewState.Category);
            }

            if (IsToolboxTalksShown && SelectedSource == null)
            {
                SetState(CreateNewState.SearchAndSource);
            }

            if (IsPreviewShown)
            {
                // Null is ignored by OnPropertyChanged, so this clears the talk without reopening
                // a preview. SetState(ToolboxTalk) then re-reads SelectedCategory, keeping the
                // browse filter, or 0 after a search.
                SelectedToolBoxTalk = null;
                SetState(CreateNewState.ToolboxTalk);
            }

            if (IsConfirmationShown)
            {
                // Back from the form keeps the selected talk and the already downloaded PDF, so
                // the preview is not fetched again.
                SetState(CreateNewState.DocumentPreview);
            }
        }

        /// <summary>
        /// Turns off all five panel flags before turning one on, so exactly one panel is visible
        /// after each call. Entering a panel also records the filter it implies. For example, a
        /// source with IndustryId 4 and then a category with CategoryId 9 leave the query at (4, 9,
        /// empty terms); the first panel resets all three.
        /// </summary>
        private void SetState(CreateNewState state)
        {
            IsSourcesShown = false;
            IsCategoriesShown = false;
            IsToolboxTalksShown = false;
            IsPreviewShown = false;
            IsConfirmationShown = false;

            switch (state)
            {
                case CreateNewState.SearchAndSource:
                    _CurrentIndustryId = 0;
                    _CurrentCategoryId = 0;
                    _CurrentSearchTerms = string.Empty;
                    IsSourcesShown = true;
                    break;
                case CreateNewState.Category:
                    _CurrentIndustryId = SelectedSource?.IndustryId ?? 0;
                    IsCategoriesShown = true;
                    break;
                case CreateNewState.ToolboxTalk:
                    _CurrentCategoryId = SelectedCategory?.CategoryId ?? 0;
                    IsToolboxTalksShown = true;
                    break;
                case CreateNewState.DocumentPreview:
                    IsPreviewShown = true;
                    break;
                case CreateNewState.Confirmation:
                    IsConfirmationShown = true;
                    break;
            }
        }

        /// <summary>
        /// Fetched once per view model. A failed or empty fetch leaves Sources empty, so the next
        /// appearance tries again.
        /// </summary>
        private async Task LoadSources()
        {
            if (Sources.Count > 0)
                return;

            var industries = await TryToGetIndustriesFromDataProvider();
            if (industries == null || industries.Count == 0)
                return;

            industries.ForEach(x => Sources.Add(x));
        }

        /// <summary>
        /// Clearing first makes the previous source's categories disappear even when the fetch
        /// fails; a failure leaves the list empty.
        /// </summary>
        private async Task LoadCategories()
        {
            Categories.Clear();

            var categories = await TryToGetCategoriesFromDataProvider();
            if (categories == null || categories.Count == 0)
                return;

            categories.ForEach(x => Categories.Add(x));
        }

        /// <summary>
        /// Clears the old list, then fetches with whatever filter SetState or Search stored; a
        /// failure leaves it empty.
        /// </summary>
        private async Task LoadToolBoxTalks()
        {
            ToolBoxTalks.Clear();

            var toolBoxTalks = await TryToGetToolBoxTalksFromDataProvider();
            if (toolBoxTalks == null || toolBoxTalks.Count == 0)
                return;

            toolBoxTalks.ForEach(x => ToolBoxTalks.Add(x));
        }

        /// <summary>
        /// Loaded once, like Sources. The first group returned is given Constants.One so its box
        /// starts checked; a box is checked when Selected differs from Constants.Zero. Value
        /// carries GroupId as text, so group 12 becomes "12", and those strings are what
        /// ConfirmMeeting sends.
        /// </summary>
        private async Task LoadEmployeeGroups()
        {
            if (EmployeeGroups.Count > 0)
                return;

            var employeeGroups = await TryToGetUserGroupsFromDataProvider();
            if (employeeGroups == null || employeeGroups.Count == 0)
                return;

            var first = employeeGroups.First();
            first.Selected = Constants.One;

            employeeGroups
                .ForEach(x => EmployeeGroups.Add(
                    new CheckboxListItem
                    {
                        Value = x.GroupId.ToString(),
                        Label = x.Name,
                        IsChecked = x.Selected != Constants.Zero,
                        Color = Quararel.Xamarin.Models.Enums.CheckboxColor.Dark
                    }));
        }

        /// <summary>
        /// Switches the panel before loading, so the new panel is visible while its list is fetched
        /// under the busy flag.
        /// </summary>
        private async Task SelectedSourceChanged()
        {
            using var busy = ShowBusyWhileExecuting();

            SetState(CreateNewState.Category);
            await LoadCategories();
        }

        /// <summary>
        /// The order is needed: entering the talk panel is what copies SelectedCategory's id into
        /// the filter that LoadToolBoxTalks reads.
        /// </summary>
        private async Task SelectedCategoryChanged()
        {
            using var busy = ShowBusyWhileExecuting();

            SetState(CreateNewState.ToolboxTalk);
            await LoadToolBoxTalks();
        }

        /// <summary>
        /// Also runs on every language change, with or without a selected talk.
        /// </summary>
        private async Task SelectedToolBoxTalkChanged()
        {
            using var busy = ShowBusyWhileExecuting();

            SetState(CreateNewState.DocumentPreview);

            CanChooseLanguage = !string.IsNullOrWhiteSpace(SelectedToolBoxTalk?.SecondLanguage);

            // The && short-circuit means SecondLanguage is lowercased only when it is non-blank.
            // Example: SecondLanguage "ES" with language "es" picks FileNameSpanish; with "en", or
            // with no SecondLanguage, it picks FileName.
            var url = CanChooseLanguage && SelectedLanguage?.Value == SelectedToolBoxTalk.SecondLanguage.ToLower()
                ? SelectedToolBoxTalk?.FileNameSpanish
                : SelectedToolBoxTalk?.FileName;

            // Cleared first, so the previous PDF is dropped before the download and stays cleared
            // when the talk has no file for that language.
            PdfFileToShow = string.Empty;

            if (string.IsNullOrWhiteSpace(url))
                return;

            // Every preview reuses one path whose old file is deleted first, so a previous talk's
            // PDF is not left under it.
            var filePath = TryToCreateTemporaryPdfFilePath();
            await TryToCreateTemporaryPdfFile(url, filePath);

            PdfFileToShow = filePath;
        }

        /// <summary>
        /// Copies the terms and zeroes both ids, so the talk query is sent with ids 0 and the
        /// copied terms.
        /// </summary>
        private async Task Search()
        {
            using var busy = ShowBusyWhileExecuting();

            // The typed terms are copied here, so later edits to the search box do not change the
            // list until Search runs again.
            _CurrentSearchTerms = SearchTerms;
            // SetState(ToolboxTalk) below then copies SelectedCategory's id, so the category id
            // stays 0 only while no category is selected.
            _CurrentIndustryId = 0;
            _CurrentCategoryId = 0;

            // Don't set the search here so we can preserve what the user searched for
            // most likely for when they hit the back button in ToolboxTalks state
            SetState(CreateNewState.ToolboxTalk);

            await LoadToolBoxTalks();
        }

        /// <summary>
        /// Opens the platform mail composer with a prefilled request. Any exception from composing
        /// is reported with an alert instead.
        /// </summary>
        private async Task EmailSupport()
        {
            try
            {
                var message = new EmailMessage
                {
                    To = new List<string> {"info@support.example"},
                    Subject = "Request for new training source",
                    BodyFormat = EmailBodyFormat.PlainText,
                    Body = "Hello Brightline Team,\n\nPlease contact me regarding adding my own custom Toolbox Talks to the Safety Training App."
                };
                await Email.ComposeAsync(message);
            }
            catch
            {
                await _DialogService.DisplayAlert(string.Empty, "You will need to setup an email account in order to send Safety Training an email.", "OK");
            }
        }

        /// <summary>
        /// Needs SelectedToolBoxTalk to be set, since its title seeds the form. Groups are reloaded
        /// only if the earlier load left them empty. The date is today at midnight, from
        /// DateTime.Now.Date, and location, project and notes start blank.
        /// </summary>
        private async Task CreateMeeting()
        {
            using var busy = ShowBusyWhileExecuting();

            await LoadEmployeeGroups();

            NewTitle = SelectedToolBoxTalk.Title;
            NewDescription = "Weekly Toolbox Talk";
            NewDate = DateTime.Now.Date;
            NewLocation = string.Empty;
            NewProject = string.Empty;
            NewNotes = string.Empty;

            SetState(CreateNewState.Confirmation);
        }

        /// <summary>
        /// Checks title, then description, then that some group is checked, and reports only the
        /// first failure. The alerts are started but not awaited, so false returns at once.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrWhiteSpace(NewTitle))
            {
                _DialogService.DisplayAlert("Cannot Save", "Please enter a title.", "OK");
                return false;
            }

            if (string.IsNullOrWhiteSpace(NewDescription))
            {
                _DialogService.DisplayAlert("Cannot Save", "Please enter a description.", "OK");
                return false;
            }

            if (!EmployeeGroups.Any(x => x.IsChecked))
            {
                _DialogService.DisplayAlert("Cannot Save", "Please select a group.", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates, then sends the checked group ids. On success it navigates back before showing
        /// the saved alert; on failure the form stays open with an error alert.
        /// </summary>
        private async Task ConfirmMeeting()
        {
            using var busy = ShowBusyWhileExecuting();

            if (!Validate())
                return;

            var selectedEmployeeGroupIds = EmployeeGroups
                .Where(x => x.IsChecked).Select(x => x.Value)
                .ToList();

            if (await TryToCreateMeetingInDataProvider(selectedEmployeeGroupIds))
            {
                await Routing.GoBack();
                await _DialogService.DisplayAlert("Meeting Created", "Meeting has been saved!", "OK");
            }
            else
            {
                await _DialogService.DisplayAlert("Error Saving", "The meeting cannot be saved right now. Please try again later.", "OK");
            }
        }

        /// <summary>
        /// Any exception from the data provider counts as a failed save; the user is told and stays
        /// on the confirmation form.
        /// </summary>
        private async Task<bool> TryToCreateMeetingInDataProvider(List<string> selectedEmployeeGroupIds)
        {
            try
            {
                return await DataProvider.CreateMeeting(
                    NewTitle,
                    NewDescription,
                    SelectedToolBoxTalk.ToolBoxTalkId,
                    NewDate,
                    NewLocation,
                    NewProject,
                    NewNotes,
                    selectedEmployeeGroupIds);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A null SelectedSource throws inside the try and so also yields null.
        /// </summary>
        private async Task<List<Category>> TryToGetCategoriesFromDataProvider()
        {
            try
            {
                return await DataProvider.GetCategories(SelectedSource.IndustryId);
            }
            catch
            {
                return null;
            }
        }

        private async Task<List<Industry>> TryToGetIndustriesFromDataProvider()
        {
            try
            {
                return await DataProvider.GetIndustries();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the filter stored by SetState or Search: ids of 0 when unset, and empty terms
        /// while browsing.
        /// </summary>
        private async Task<List<ToolBoxTalk>> TryToGetToolBoxTalksFromDataProvider()
        {
            try
            {
                return await DataProvider.GetToolBoxTalks(_CurrentIndustryId, _CurrentCategoryId, _CurrentSearchTerms);
            }
            catch
            {
                return null;
            }
        }

        private async Task<List<UserGroup>> TryToGetUserGroupsFromDataProvider()
        {
            try
            {
                return await DataProvider.GetUserGroups(0);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string if the path cannot be made or the old file cannot be deleted.
        /// </summary>
        private string TryToCreateTemporaryPdfFilePath()
        {
            try
            {
                var filePath = _FileManager.CreatePdfFilePath("preview.pdf");
                if (File.Exists(filePath))
                    File.Delete(filePath);

                return filePath;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The PDF bytes come from GetPhotoBytes; any failure in the download or the write is
        /// swallowed.
        /// </summary>
        private async Task TryToCreateTemporaryPdfFile(string pdfUrl, string localPdfPath)
        {
            try
            {
                var pdfBytes = await DataProvider.GetPhotoBytes(pdfUrl);
                File.WriteAllBytes(localPdfPath, pdfBytes);
            }
            catch { }
        }

        /// <summary>
        /// Panels in the order the user moves through them. OnBackButton steps back one from the
        /// current panel, except that a talk list reached by search returns to SearchAndSource.
        /// </summary>
        private enum CreateNewState
        {
            SearchAndSource,
            Category,
            ToolboxTalk,
            DocumentPreview,
            Confirmation
        }
    }
}
