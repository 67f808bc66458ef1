/*
 * Hosts the edit screen for one training event by splitting it into six section view models
 * (training, users, signatures, photo, settings and email). Each is built once in the constructor
 * from the static PassedMeeting and the shared routing, variables and service objects. When the
 * page appears, it sets the title from the meeting and starts each section's own appearing
 * command. A save in the users section triggers a reload of the signatures section, which is the
 * only link between sections made in this class.
 */
using SafetyTraining.Models;
using SafetyTraining.Services;
using SafetyTraining.ViewModels.Edit;
using System;
using System.Threading.Tasks;

using Splat;

using Quararel.Xamarin.Services;

namespace SafetyTraining.ViewModels
{
    public class EditViewModel : BaseViewModel
    {
        private readonly IDialogService _DialogService;
        private readonly IRestService _RestService;

        private readonly IFileManager _FileManager;

        /// <summary>
        /// Must be assigned before the view model is constructed, because each section receives it
        /// as a constructor argument. Assigning a different meeting afterwards does not change what
        /// the sections already received, while the title reads the current value on every
        /// appearance.
        /// </summary>
        public static TrainingEvent PassedMeeting { get; set; }

        public TrainingViewModel Training { get; }
        public UsersViewModel Users { get; }
        public SignaturesViewModel Signatures { get; }

        public PhotoViewModel Photo { get; }

        public Edit.SettingsViewModel Settings { get; }

        public EmailViewModel Email { get; }

        private bool _IsEmailShown;
        public bool IsEmailShown
        {
            get
            {
                return this._IsEmailShown;
            }
            set
            {
                this.SetProperty(ref this._IsEmailShown, value);
            }
        }

        public EditViewModel(IRoutingService routing, IVariables variables, IDialogService dialogService, IRestService restService, IFileManager fileManager)
            : base(routing, variables)
        {
            // A null argument falls back to the Splat locator, so the parameterless constructor
            // resolves every dependency there.
            this._DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
            this._RestService = restService ?? Locator.Current.GetService<IRestService>();

            this._FileManager = fileManager ?? Locator.Current.GetService<IFileManager>();

            this.Training = new TrainingViewModel(EditViewModel.PassedMeeting, this.Routing, this.Variables, this._FileManager, this._DialogService, this._RestService);
            this.Users = new UsersViewModel(EditViewModel.PassedMeeting, this.Routing, this.Variables, this._DialogService);
            // Subscribed once in the constructor. Each UsersSaved event re-runs the signatures
            // section's appearing command.
            this.Users.UsersSaved += this.Users_UsersSaved;
            this.Signatures = new SignaturesViewModel(EditViewModel.PassedMeeting, this.Routing, this.Variables, this._DialogService);

            this.Photo = new PhotoViewModel(EditViewModel.PassedMeeting, this.Routing, this.Variables, this._DialogService, this._RestService);

            this.Settings = new Edit.SettingsViewModel(EditViewModel.PassedMeeting, this.Routing, this.Variables, this._DialogService);

            this.Email = new EmailViewModel(EditViewModel.PassedMeeting, this.Routing, this.Variables, this._DialogService, this._RestService);

            this.IsEmailShown = true;
        }

        public EditViewModel() : this(null, null, null, null, null) { }

        private void Users_UsersSaved(object sender, EventArgs e)
        {
            this.Signatures.PageAppearingCommand.Execute(null);
        }

        protected override async Task OnPageAppearing()
        {
            // ICommand.Execute returns void, so none of the section loads below is awaited, and
            // the busy scope only covers starting them in this order.
            using (this.ShowBusyWhileExecuting())
            {
                this.LoadValuesFromPassedMeeting();

                this.Training.PageAppearingCommand.Execute(null);
                this.Users.PageAppearingCommand.Execute(null);
                this.Signatures.PageAppearingCommand.Execute(null);
                this.Photo.PageAppearingCommand.Execute(null);
                this.Settings.PageAppearingCommand.Execute(null);
                this.Email.PageAppearingCommand.Execute(null);
            }
        }

        private void LoadValuesFromPassedMeeting()
        {
            // A null PassedMeeting leaves Title null rather than throwing.
            this.Title = EditViewModel.PassedMeeting?.Title;
        }
    }
}
