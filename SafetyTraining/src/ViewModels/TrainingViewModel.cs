/*
 * Shows one meeting's training PDF in English or, when a Spanish file exists, in the chosen second
 * language, and can email the material to the user. Each time the page appears or SelectedLanguage
 * changes, the matching remote file is downloaded to a local path, and that path is published in
 * PdfFileToShow for the viewer. Emailing asks for confirmation, calls the REST service, and goes
 * to the login route when the reply is the quoted text Invalid UUID.
 */
using SafetyTraining.Models;
using SafetyTraining.Services;
using Quararel.Xamarin.Models;
using Quararel.Xamarin.Services;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;

namespace SafetyTraining.ViewModels
{
	public class TrainingViewModel : BaseViewModel
	{
		#region Fields

		private readonly TrainingEvent _Meeting;

		private readonly IFileManager _FileManager;

		private readonly IDialogService _DialogService;

		private readonly IRestService _RestService;

		private RadioButtonListItem _SelectedLanguage;

		private bool _CanChooseLanguage;

		private string _PdfFileToShow;

		private bool _IsEmailShown;

		#endregion

		#region Props

		public ObservableCollection<RadioButtonListItem> Languages { get; }

		public RadioButtonListItem SelectedLanguage
		{
			get
			{ 
                return this._SelectedLanguage;
			}
			set
			{ 
                this.SetProperty(ref this._SelectedLanguage, value);
			}
		}

		public bool CanChooseLanguage
		{
			get
			{ 
                return this._CanChooseLanguage;
			}
			set
			{ 
                this.SetProperty(ref this._CanChooseLanguage, value);
			}
		}

		public string PdfFileToShow
		{
			get
			{ 
                return this._PdfFileToShow;
            }
			set
			{ 
                this.SetProperty(ref this._PdfFileToShow, value);
            }
		}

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

		public IAsyncCommand EmailMaterialCommand { get; }

		#endregion

		#region Constructors

		public TrainingViewModel(TrainingEvent meeting, IRoutingService routing, IVariables variables, IFileManager fileManager, IDialogService dialogService, IRestService restService) : base(routing, variables)
		{
			_Meeting = meeting;
			_FileManager = fileManager;
			_DialogService = dialogService;
			_RestService = restService;
			Languages = new ObservableCollection<RadioButtonListItem>
            {
                new RadioButtonListItem { Value = "en", Label = "EN" },
                new RadioButtonListItem { Value = "es", Label = "ES" },
            };
			// The backing field is set directly, so no change is raised and no download starts
			// here; the first download happens when the page appears.
			_SelectedLanguage = Languages[0];
			CanChooseLanguage = !string.IsNullOrWhiteSpace(_Meeting.SpanishFileName);

			EmailMaterialCommand = new AsyncCommand(EmailMaterial);

            // Decided once, at construction: the email option is offered only to accounts numbered
            // below Constants.FreeAccountsStartingAccountId, and only while online.
            IsEmailShown = Variables.AccountID < Constants.FreeAccountsStartingAccountId && IsOnline;
        }

		#endregion

		#region Methods

		protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			base.OnPropertyChanged(propertyName);

			if(propertyName == nameof(SelectedLanguage))
			{
				await SetPdfFileToShow();
			}
		}

		protected override async Task OnPageAppearing()
		{
			using (var busy = ShowBusyWhileExecuting())
			{
				await SetPdfFileToShow();
			}
		}

		private async Task EmailMaterial()
		{
			using (var busy = ShowBusyWhileExecuting())
			{
				bool answer = await _DialogService.DisplayYesNoAlert("Email Training Material?", $"This training material will be emailed to {Variables.UsersEmail}.", "Email", "Cancel");

				if(!answer)
				{
					return;
				}

				var result = await _RestService.EmailTrainingMaterial(_Meeting.TrainingEventId, Variables.UsersEmail);

				// The reply is compared as raw text, including its JSON quotes. That reply sends
				// the user to login and skips the confirmation.
				if(result == "\"Invalid UUID\"")
				{
					await Routing.NavigateTo("///login");
					return;
				}

				await _DialogService.DisplayAlert(string.Empty, $"The requested training material has been emailed to {Variables.UsersEmail}.", "OK");
			}
		}

		private async Task SetPdfFileToShow()
		{
			// The Spanish file is used only when one exists and the selected value equals the
			// meeting's SecondLanguage in lower case. For example, SecondLanguage "ES" with ES
			// picked gives "es" == "es", so SpanishFileName is used; every other case falls back
			// to FileName.
			string fileUrl = CanChooseLanguage && SelectedLanguage?.Value == _Meeting.SecondLanguage.ToLower() ? _Meeting?.SpanishFileName : _Meeting?.FileName;

			// Cleared first, so the viewer drops the previous document while the new one loads,
			// and stays empty if there is no file or the download fails.
			PdfFileToShow = string.Empty;
			if (!string.IsNullOrWhiteSpace(fileUrl))
			{
				// Each language has its own local file, so overlapping downloads cannot overwrite
				// each other; only the language still selected is shown.
				var language = SelectedLanguage;
				// Only the last segment of the URL is passed to the file manager to build the
				// local path; for example, .../docs/intro.pdf gives intro.pdf.
				string localPdfPath = _FileManager.CreatePdfFilePath(System.IO.Path.GetFileName(fileUrl));

				if(!await TryToSavePdfLocally(fileUrl, localPdfPath))
				{
					await _DialogService.DisplayAlert("Error", "The training material cannot be loaded right now. Please try again later.", "OK");
					return;
				}

				if(language == SelectedLanguage)
				{
					PdfFileToShow = localPdfPath;
				}
			}
		}

		private async Task<bool> TryToSavePdfLocally(string pdfUrl, string localPdfPath)
		{
			try
			{
				// Any older copy of this file is deleted first, so a failed download leaves no stale
				// file.
				if(System.IO.File.Exists(localPdfPath))
				{
					System.IO.File.Delete(localPdfPath);
				}

				// Downloads the remote file's bytes; any exception from the download or from
				// writing the file returns false.
				var bytes = await DataProvider.GetPhotoBytes(pdfUrl);

				System.IO.File.WriteAllBytes(localPdfPath, bytes);
				return true;
			}
			catch
			{
				return false;
			}
		}

		#endregion
	}
}
