/*
 * Lists the attendees of one training meeting and drives a single-signature editor: selecting an
 * attendee loads any stored signature image and opens the editor with this same view model.
 * IsSignatureSaved tracks whether the bytes shown are the stored ones. New bytes clear it, which
 * enables Save and disables Delete, and every change to it re-checks both commands. Save and
 * Delete call the data provider, then either go back and confirm, or show an error and stay.
 */
using SafetyTraining.Models;
using SafetyTraining.Services;
using Quararel.Xamarin.Services;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace SafetyTraining.ViewModels.Edit
{
	public class SignaturesViewModel : BaseViewModel
	{
		#region Fields

		private readonly TrainingEvent _Meeting;

		private readonly IDialogService _DialogService;

		private EventUser _SelectedSignature;

		/// <summary>
		/// Image bytes of the selected signature, loaded from storage or set through binding; null
		/// means there is no signature.
		/// </summary>
		private byte[] _SelectedSignatureBytes;

		private bool _IsSignatureSaved;

		#endregion

		#region Props

		public ObservableCollection<EventUser> Signatures { get; }

		public EventUser SelectedSignature
		{
			get
			{ 
                return this._SelectedSignature;
			}
			set
			{ 
                this.SetProperty(ref this._SelectedSignature, value);
			}
		}

		public byte[] SelectedSignatureBytes
		{
			get
			{ 
                return this._SelectedSignatureBytes;
			}
			set
			{ 
                this.SetProperty(ref this._SelectedSignatureBytes, value);
			}
		}

		public bool IsSignatureSaved
		{
			get
			{ 
                return this._IsSignatureSaved;
			}
			set
			{ 
                this.SetProperty(ref this._IsSignatureSaved, value);
			}
		}

		public IAsyncCommand<EventUser> SelectSignatureCommand { get; }

		public IAsyncCommand SaveSignatureCommand { get; }

		public IAsyncCommand DeleteSignatureCommand { get; }

		#endregion

		#region Constructors

		public SignaturesViewModel(TrainingEvent meeting, IRoutingService routing, IVariables variables, IDialogService dialogService) : base(routing, variables)
		{
			_Meeting = meeting;
			_DialogService = dialogService;
			Signatures = new ObservableCollection<EventUser>();
			SelectSignatureCommand = new AsyncCommand<EventUser>(SelectSignature);
			SaveSignatureCommand = new AsyncCommand(SaveSignature, CanSaveSignature);
			DeleteSignatureCommand = new AsyncCommand(DeleteSignature, CanDeleteSignature);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Setting SelectedSignatureBytes marks the signature as unsaved, and that change in turn
		/// re-checks whether Save and Delete can run, so any new bytes enable Save.
		/// </summary>
		protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			base.OnPropertyChanged(propertyName);

			if(propertyName == nameof(SelectedSignatureBytes))
			{
				IsSignatureSaved = false;
			}
			if(propertyName == nameof(IsSignatureSaved))
			{
				EvaluateIfCommandsCanExecute();
			}
		}

		protected override async Task OnPageAppearing()
		{
			await LoadSignatures();
		}

		private async Task LoadSignatures()
		{
			Signatures.Clear();

			var users = await TryToGetSignaturesFromDataProvider();
			if(users == null || users.Count == 0)
			{
				return;
			}

			users.ForEach(x =>
			{
				Signatures.Add(x);
			});
		}

		private async Task<System.Collections.Generic.List<EventUser>> TryToGetSignaturesFromDataProvider()
		{
			try
			{
				return await DataProvider.GetSignatures(_Meeting.TrainingEventId);
			}
			catch (Exception)
			{ 
				return null;
			}
		}

		private async Task SelectSignature(EventUser user)
		{
			SelectedSignature = user;
			SelectedSignatureBytes = null;
			// Set true after the bytes are cleared, because clearing them marks the signature
			// unsaved. An attendee with no stored file therefore ends with null bytes and neither
			// command enabled.
			IsSignatureSaved = true;

			if(!string.IsNullOrWhiteSpace(SelectedSignature.SignatureFile))
			{
				SelectedSignatureBytes = await TryToGetBytesFromDataProvider();
				// Loading the bytes marks the signature unsaved again, so the flag is restored
				// here: stored bytes enable Delete only, while a failed load leaves null bytes and
				// neither command.
				IsSignatureSaved = true;
			}

			// The editor is opened with this same instance, so its Save and Delete act on the
			// selection set above.
			await Routing.EditSingleSignature(this);
		}

		/// <summary>
		/// Save needs unsaved, non-null bytes, while Delete below needs saved, non-null bytes, so
		/// the two are never enabled together.
		/// </summary>
		private bool CanSaveSignature() => !IsSignatureSaved && SelectedSignatureBytes != null;

		private async Task SaveSignature()
		{
			using (var busy = ShowBusyWhileExecuting())
			{
				bool success = await TryToSaveSignatureInDataProvider();
				if(!success)
				{
					await _DialogService.DisplayAlert("Error saving signature.", string.Empty, "OK");
					return;
				}

				// On success the editor is left before the confirmation is shown; on failure the
				// user stays on it.
				await Routing.GoBack();

				await _DialogService.DisplayAlert("Signature saved.", string.Empty, "OK");
			}
		}

		private bool CanDeleteSignature() => IsSignatureSaved && SelectedSignatureBytes != null;

		private async Task DeleteSignature()
		{
			using (var busy = ShowBusyWhileExecuting())
			{
				bool success = await TryToDeleteSignatureFromDataProvider();
				if(!success)
				{
					await _DialogService.DisplayAlert("Error deleting signature", string.Empty, "OK");
					return;
				}

				await Routing.GoBack();

				await _DialogService.DisplayAlert("The signature has been deleted.", string.Empty, "OK");
			}
		}

		private void EvaluateIfCommandsCanExecute()
		{
			// Changes in command state are raised on the main thread, which bound controls need.
			Device.BeginInvokeOnMainThread(() =>
			{
				SaveSignatureCommand.RaiseCanExecuteChanged();
				DeleteSignatureCommand.RaiseCanExecuteChanged();
			});
		}

		private async Task<byte[]> TryToGetBytesFromDataProvider()
		{
			try
			{
				return await DataProvider.GetPhotoBytes(SelectedSignature.SignatureFile);
			}
			catch
			{
				return null;
			}
		}

		private async Task<bool> TryToSaveSignatureInDataProvider()
		{
			try
			{
				// Stores the bytes against this meeting and the selected attendee; any exception
				// counts as a failed save.
				return await DataProvider.SaveSignature(_Meeting.TrainingEventId, SelectedSignature.TrainingUserId, SelectedSignatureBytes);
			}
			catch (Exception)
			{ 
				return false;
			}
		}

		private async Task<bool> TryToDeleteSignatureFromDataProvider()
		{
			try
			{
				return await DataProvider.DeleteSignature(_Meeting.TrainingEventId, SelectedSignature.TrainingUserId);
			}
			catch
			{
				return false;
			}
		}

		#endregion
	}
}
