/*
 * Fills an email form from stored settings when the page appears and sends it when EmailCommand
 * runs. Email checks the To address and every non-blank CC, writes the CC choices back to
 * Variables, and then calls IRestService.EmailReport for the meeting given to the constructor
 * while the busy state is shown. Invalid input, a failed send and a sent report each end in an
 * alert through the dialog service.
 */
using System.Linq;
using System.Threading.Tasks;
using SafetyTraining.Models;
using SafetyTraining.Services;
using SafetyTraining.Utilities;
using Quararel.Xamarin.Services;
using Xamarin.CommunityToolkit.ObjectModel;

namespace SafetyTraining.ViewModels.Edit
{
    /// <summary>
    /// Emails the meeting's report to one address with up to three CCs. A CC whose Save box is
    /// ticked is remembered for the next report; an unticked one is forgotten.
    /// </summary>
    public class EmailViewModel : BaseViewModel
    {
        /// <summary>
        /// The meeting whose TrainingEventId the report is sent for; it is fixed at construction.
        /// </summary>
        private readonly TrainingEvent _Meeting;
        private readonly IDialogService _DialogService;
        private readonly IRestService _RestService;

        private string _ToEmail;
        private string _Cc1Email;
        private string _Cc2Email;
        private string _Cc3Email;
        /// <summary>
        /// The Save ticks decide only which CC addresses are stored, never which are sent.
        /// </summary>
        private bool _IsCc1Selected;
        private bool _IsCc2Selected;
        private bool _IsCc3Selected;

        public string ToEmail
        {
            get => _ToEmail;
            set => SetProperty(ref _ToEmail, value);
        }

        public string Cc1Email
        {
            get => _Cc1Email;
            set => SetProperty(ref _Cc1Email, value);
        }

        public string Cc2Email
        {
            get => _Cc2Email;
            set => SetProperty(ref _Cc2Email, value);
        }

        public string Cc3Email
        {
            get => _Cc3Email;
            set => SetProperty(ref _Cc3Email, value);
        }

        public bool IsCc1Selected
        {
            get => _IsCc1Selected;
            set => SetProperty(ref _IsCc1Selected, value);
        }

        public bool IsCc2Selected
        {
            get => _IsCc2Selected;
            set => SetProperty(ref _IsCc2Selected, value);
        }

        public bool IsCc3Selected
        {
            get => _IsCc3Selected;
            set => SetProperty(ref _IsCc3Selected, value);
        }

        public IAsyncCommand EmailCommand { get; }

        public EmailViewModel(TrainingEvent meeting, IRoutingService routing, IVariables variables, IDialogService dialogService, IRestService restService) : base(routing, variables)
        {
            _Meeting = meeting;
            _DialogService = dialogService;
            _RestService = restService;

            EmailCommand = new AsyncCommand(Email);
        }

        /// <summary>
        /// To starts as the user's own address and the CCs as the saved ones.
        /// </summary>
        protected override Task OnPageAppearing()
        {
            ToEmail = Variables.UsersEmail;
            Cc1Email = Variables.EmailCC1;
            Cc2Email = Variables.EmailCC2;
            Cc3Email = Variables.EmailCC3;
            // A saved CC starts ticked, so sending without changes keeps it saved; an empty slot
            // starts unticked.
            IsCc1Selected = !string.IsNullOrWhiteSpace(Cc1Email);
            IsCc2Selected = !string.IsNullOrWhiteSpace(Cc2Email);
            IsCc3Selected = !string.IsNullOrWhiteSpace(Cc3Email);

            return Task.CompletedTask;
        }

        private async Task Email()
        {
            var ccs = new[] { Cc1Email, Cc2Email, Cc3Email }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToList();

            // Every check runs on trimmed text. One invalid CC blocks the whole send, and then
            // nothing is saved or sent.
            if (string.IsNullOrWhiteSpace(ToEmail) || !ValidateMethods.IsValidEmail(ToEmail.Trim()) || !ccs.All(ValidateMethods.IsValidEmail))
            {
                await _DialogService.DisplayAlert("Invalid Email", "Please enter valid email addresses.", "OK");
                return;
            }

            // Settings are written before the send, so they change even if the send later fails.
            // An unticked or null CC is stored as an empty string, never as null.
            Variables.EmailCC1 = IsCc1Selected ? Cc1Email?.Trim() ?? string.Empty : string.Empty;
            Variables.EmailCC2 = IsCc2Selected ? Cc2Email?.Trim() ?? string.Empty : string.Empty;
            Variables.EmailCC3 = IsCc3Selected ? Cc3Email?.Trim() ?? string.Empty : string.Empty;

            // The busy scope ends only when this block ends, after the awaited alert as well.
            using (ShowBusyWhileExecuting())
            {
                if (!await TryToEmailReportInRestService(ToEmail.Trim(), string.Join(",", ccs)))
                {
                    await _DialogService.DisplayAlert("Error", "The report cannot be emailed right now. Please try again later.", "OK");
                    return;
                }

                await _DialogService.DisplayAlert(string.Empty, $"The report has been emailed to {ToEmail.Trim()}.", "OK");
            }
        }

        private async Task<bool> TryToEmailReportInRestService(string email, string commaDelimitedCcEmails)
        {
            // Any exception from the service becomes false, so a network failure shows the same
            // error alert as a refused send.
            try
            {
                return await _RestService.EmailReport(_Meeting.TrainingEventId, email, commaDelimitedCcEmails);
            }
            catch
            {
                return false;
            }
        }
    }
}
