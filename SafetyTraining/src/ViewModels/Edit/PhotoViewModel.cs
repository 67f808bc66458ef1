/*
 * Shows the photo attached to a training event and lets the user upload a replacement or delete
 * the stored one. The photo is fetched when the page appears, and the IsSaved flag then decides
 * which command is enabled: Upload only for an unsent photo, Delete only for a saved one.
 * Assigning Photo clears IsSaved, and every IsSaved notification re-checks both commands. So code
 * that loads or clears a photo must set IsSaved after Photo, or the command state ends up wrong.
 */
using SafetyTraining.Models;
using SafetyTraining.Services;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Quararel.Xamarin.Services;
using System.Runtime.CompilerServices;

namespace SafetyTraining.ViewModels.Edit
{
    public class PhotoViewModel : BaseViewModel
    {
        private readonly TrainingEvent _Meeting;
        private readonly IDialogService _DialogService;
        private readonly IRestService _RestService;
        private byte[] _Photo;
        private bool _IsSaved;

        public byte[] Photo
        {
            get => _Photo;
            set => SetProperty(ref _Photo, value);
        }

        public bool IsSaved
        {
            get => _IsSaved;
            set => SetProperty(ref _IsSaved, value);
        }

        public IAsyncCommand UploadCommand { get; }
        public IAsyncCommand DeleteCommand { get; }

        public PhotoViewModel(TrainingEvent meeting, IRoutingService routing, IVariables variables, IDialogService dialogService, IRestService restService) : base(routing, variables)
        {
            _Meeting = meeting;
            _DialogService = dialogService;
            _RestService = restService;

            UploadCommand = new AsyncCommand(Upload, CanUpload);
            DeleteCommand = new AsyncCommand(Delete, CanDelete);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            // A new Photo is treated as unsent; the IsSaved notification that follows is what
            // refreshes the commands.
            if (propertyName == nameof(Photo)) IsSaved = false;
            if (propertyName == nameof(IsSaved)) EvaluateIfCommandsCanExecute();
        }

        protected override Task OnPageAppearing() => LoadPhoto();

        private async Task LoadPhoto()
        {
            // Returning early keeps a picked but unsent photo when the page reappears.
            if (Photo != null) return;

            if (!string.IsNullOrWhiteSpace(_Meeting.PictureFile))
            {
                // A failed fetch yields null, so with IsSaved true below, neither command is
                // enabled.
                Photo = await TryToLoadPhotoBytesFromService();
            }

            // Set after Photo, because the Photo assignment above would otherwise leave it false.
            IsSaved = true;
        }

        /// <summary>
        /// For example, picking a photo sets IsSaved false, which enables Upload and disables
        /// Delete.
        /// </summary>
        private bool CanUpload() => _Meeting != null && !IsSaved && Photo != null;

        private async Task Upload()
        {
            // Arrays compare by reference, so even a re-pick with identical bytes counts as
            // unsent.
            var uploading = Photo;
            if (!await TryToUploadPhotoToService())
            {
                await _DialogService.DisplayAlert("Upload Failed", "Uploading the photo failed. Please try again later.", "OK");
                return;
            }
            // A photo picked during the upload is still unsent.
            IsSaved = Photo == uploading;
            await _DialogService.DisplayAlert("Uploaded", "The photo has been saved.", "OK");
        }

        private bool CanDelete() => _Meeting != null && IsSaved && Photo != null;

        private async Task Delete()
        {
            var delete = await _DialogService.DisplayYesNoAlert("Delete Photo?", "Are you sure you want to delete this photo?", "Delete", "Cancel");
            if (!delete) return;

            if (await TryToDeletePhotoInService())
            {
                await _DialogService.DisplayAlert("Deleted", "The photo has been removed.", "OK");
                // Clearing the file name stops the next page appearance from fetching the deleted
                // photo again.
                _Meeting.PictureFile = string.Empty;
                Photo = null;
                // Must follow Photo = null, which has just reset the flag to false.
                IsSaved = true;
            }
        }

        /// <summary>
        /// Posted to the main thread because IsSaved is often set after an await.
        /// </summary>
        private void EvaluateIfCommandsCanExecute() => Device.BeginInvokeOnMainThread(() =>
        {
            UploadCommand.RaiseCanExecuteChanged();
            DeleteCommand.RaiseCanExecuteChanged();
        });

        /// <summary>
        /// These wrappers turn exceptions into null or false, so callers only branch on the result.
        /// </summary>
        private async Task<byte[]> TryToLoadPhotoBytesFromService()
        {
            try { return await DataProvider.GetPhotoBytes(_Meeting.PictureFile); }
            catch { return null; }
        }

        private async Task<bool> TryToDeletePhotoInService()
        {
            try { return await _RestService.DeletePhoto(_Meeting.TrainingEventId); }
            catch { return false; }
        }

        private async Task<bool> TryToUploadPhotoToService()
        {
            try { return await DataProvider.SavePhoto(_Meeting.TrainingEventId, Photo); }
            catch { return false; }
        }
    }
}
