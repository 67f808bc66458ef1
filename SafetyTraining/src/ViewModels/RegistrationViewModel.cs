/*
 * Backs the sign-up form: the view binds the text fields and the state picker, and RegisterCommand
 * runs validation, then the service call, then an alert with the outcome. IsValid gathers every
 * problem into one alert and stops the flow before anything is sent. Only after it passes does
 * TryToRegisterInRestService trim the fields and post them. It turns any exception into null,
 * which Register shows as a connectivity message. CancelCommand only navigates back to the sign-in
 * route.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SafetyTraining.Models;
using SafetyTraining.Services;
using SafetyTraining.Utilities;
using Quararel.Xamarin.Models;
using Quararel.Xamarin.Services;
using Splat;
using Xamarin.CommunityToolkit.ObjectModel;

namespace SafetyTraining.ViewModels
{
    /// <summary>
    /// Sign-up form for a new account. Register checks the form, sends it to the service and shows
    /// the service's answer; Cancel goes back to sign-in.
    /// </summary>
    public class RegistrationViewModel : BaseViewModel
    {
        private readonly IRestService _RestService;
        private readonly IDialogService _DialogService;

        private string _FirstName;
        private string _LastName;
        private string _Email;
        private string _ConfirmEmail;
        private string _Company;
        private string _Address1;
        private string _Address2;
        private string _City;
        /// <summary>
        /// Null until a state is picked; IsValid then reports the state as missing.
        /// </summary>
        private DropDownListItem _SelectedState;
        private string _ZipCode;
        private string _PhoneNumber;

        /// <summary>
        /// Value is the postal abbreviation sent to the service.
        /// </summary>
        private static readonly string[,] _States =
        {
            {"AL", "Alabama"}, {"AK", "Alaska"}, {"AZ", "Arizona"}, {"AR", "Arkansas"}, {"CA", "California"},
            {"CO", "Colorado"}, {"CT", "Connecticut"}, {"DE", "Delaware"}, {"DC", "District of Columbia"},
            {"FL", "Florida"}, {"GA", "Georgia"}, {"HI", "Hawaii"}, {"ID", "Idaho"}, {"IL", "Illinois"},
            {"IN", "Indiana"}, {"IA", "Iowa"}, {"KS", "Kansas"}, {"KY", "Kentucky"}, {"LA", "Louisiana"},
            {"ME", "Maine"}, {"MD", "Maryland"}, {"MA", "Massachusetts"}, {"MI", "Michigan"}, {"MN", "Minnesota"},
            {"MS", "Mississippi"}, {"MO", "Missouri"}, {"MT", "Montana"}, {"NE", "Nebraska"}, {"NV", "Nevada"},
            {"NH", "New Hampshire"}, {"NJ", "New Jersey"}, {"NM", "New Mexico"}, {"NY", "New York"},
            {"NC", "North Carolina"}, {"ND", "North Dakota"}, {"OH", "Ohio"}, {"OK", "Oklahoma"}, {"OR", "Oregon"},
            {"PA", "Pennsylvania"}, {"RI", "Rhode Island"}, {"SC", "South Carolina"}, {"SD", "South Dakota"},
            {"TN", "Tennessee"}, {"TX", "Texas"}, {"UT", "Utah"}, {"VT", "Vermont"}, {"VA", "Virginia"},
            {"WA", "Washington"}, {"WV", "West Virginia"}, {"WI", "Wisconsin"}, {"WY", "Wyoming"}
        };

        public string FirstName
        {
            get => _FirstName;
            set => SetProperty(ref _FirstName, value);
        }

        public string LastName
        {
            get => _LastName;
            set => SetProperty(ref _LastName, value);
        }

        public string Email
        {
            get => _Email;
            set => SetProperty(ref _Email, value);
        }

        public string ConfirmEmail
        {
            get => _ConfirmEmail;
            set => SetProperty(ref _ConfirmEmail, value);
        }

        public string Company
        {
            get => _Company;
            set => SetProperty(ref _Company, value);
        }

        public string Address1
        {
            get => _Address1;
            set => SetProperty(ref _Address1, value);
        }

        public string Address2
        {
            get => _Address2;
            set => SetProperty(ref _Address2, value);
        }

        public string City
        {
            get => _City;
            set => SetProperty(ref _City, value);
        }

        /// <summary>
        /// Filled once in the constructor with one item per row of _States, in table order; this
        /// class does not change it afterwards.
        /// </summary>
        public ObservableCollection<DropDownListItem> States { get; }

        public DropDownListItem SelectedState
        {
            get => _SelectedState;
            set => SetProperty(ref _SelectedState, value);
        }

        public string ZipCode
        {
            get => _ZipCode;
            set => SetProperty(ref _ZipCode, value);
        }

        public string PhoneNumber
        {
            get => _PhoneNumber;
            set => SetProperty(ref _PhoneNumber, value);
        }

        public IAsyncCommand RegisterCommand { get; }
        public IAsyncCommand CancelCommand { get; }

        public RegistrationViewModel(IRoutingService routing, IVariables variables, IRestService restService, IDialogService dialogService)
            : base(routing, variables)
        {
            // A null argument falls back to the service registered with Splat's locator; the
            // parameterless constructor passes null for all four, so both services come from the
            // locator and the base receives null routing and variables.
            _RestService = restService ?? Locator.Current.GetService<IRestService>();
            _DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

            States = new ObservableCollection<DropDownListItem>();
            // GetLength(0) is the row count of the two-column table, 51 here (50 states plus DC);
            // column 0 becomes Value and column 1 the displayed Text.
            for (int i = 0; i < _States.GetLength(0); i++)
            {
                States.Add(new DropDownListItem { Value = _States[i, 0], Text = _States[i, 1] });
            }

            RegisterCommand = new AsyncCommand(Register);
            CancelCommand = new AsyncCommand(Cancel);
        }

        public RegistrationViewModel() : this(null, null, null, null)
        { }

        private async Task Register()
        {
            // Validation runs before the busy scope, so its alert appears outside that scope and a
            // failed check sends nothing.
            if (!await IsValid())
            {
                return;
            }

            using (ShowBusyWhileExecuting())
            {
                var response = await TryToRegisterInRestService();

                // A failed call gives null; otherwise the service's own header and message are shown.
                if (response == null)
                {
                    await _DialogService.DisplayAlert("Error", "Cannot communicate with the server. Please ensure your device is online.", "OK");
                    return;
                }

                // This alert is awaited inside the using block, so the busy scope ends only after
                // the alert task completes.
                await _DialogService.DisplayAlert(response.MessageHeader, response.ResponseMessage, "OK");
            }
        }

        private Task Cancel()
        {
            // The entered values are left in the properties; nothing is cleared before going back.
            return Routing.NavigateTo(Constants.LoginPageRoute);
        }

        /// <summary>
        /// Every field but Address 2 is required; the email must be valid and confirmed.
        /// </summary>
        private async Task<bool> IsValid()
        {
            var errors = new StringBuilder();

            // Each tuple pairs a value with the words used in its message; SelectedState?.Value
            // makes an unpicked state count as blank instead of throwing.
            var required = new[]
            {
                (FirstName, "first name"), (LastName, "last name"), (Email, "email"), (Company, "company"),
                (Address1, "address"), (City, "city"), (SelectedState?.Value, "state"), (ZipCode, "zip code"),
                (PhoneNumber, "phone number")
            };
            // Messages follow the tuple order, e.g. a blank first name and city give "Please enter
            // your first name." then "Please enter your city." on separate lines.
            foreach (var missing in required.Where(x => string.IsNullOrWhiteSpace(x.Item1)))
            {
                errors.AppendLine($"Please enter your {missing.Item2}.");
            }

            if (!string.IsNullOrWhiteSpace(Email) && !ValidateMethods.IsValidEmail(Email.Trim()))
            {
                errors.AppendLine("Please enter a valid email.");
            }
            else if (Email?.Trim() != ConfirmEmail?.Trim())
            {
                errors.AppendLine("The confirmation email does not match.");
            }

            // Returning false stops Register before the busy scope and the service call.
            if (errors.Length > 0)
            {
                await _DialogService.DisplayAlert("Missing Information", errors.ToString(), "OK");
                return false;
            }

            return true;
        }

        private async Task<HttpResponse<RegistrationView>> TryToRegisterInRestService()
        {
            try
            {
                // Calling Trim directly relies on IsValid having rejected blank values. Only the
                // optional Address2 needs a null check, and it is sent as an empty string when
                // missing. State is the picked item's Value, e.g. "TX" for Texas.
                return await _RestService.RegisterAsync(new RegistrationView
                {
                    FirstName = FirstName.Trim(),
                    LastName = LastName.Trim(),
                    Email = Email.Trim(),
                    Company = Company.Trim(),
                    Address1 = Address1.Trim(),
                    Address2 = Address2?.Trim() ?? string.Empty,
                    City = City.Trim(),
                    State = SelectedState.Value,
                    ZipCode = ZipCode.Trim(),
                    PhoneNumber = PhoneNumber.Trim()
                });
            }
            catch
            {
                // Every exception, of any kind, becomes null.
                return null;
            }
        }
    }
}
