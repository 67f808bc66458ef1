/*
 * Code-behind for a photo field that stores its image as a byte array. Setting ImageBytes shows
 * the photo in PhotoImage, and a null value clears it. The camera and gallery buttons both go
 * through SetPhoto, which reads the picked file into memory and writes the bytes back to
 * ImageBytes. That write updates the preview and, through the two-way binding, the bound property.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// Shows the photo in ImageBytes and replaces it with one taken by the camera or chosen from
    /// the gallery.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPicker : PrimaryControlBase
    {
        public static readonly BindableProperty ImageBytesProperty =
            BindableProperty.Create(nameof(ImageBytes), typeof(byte[]), typeof(PhotoPicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((PhotoPicker)bindable).PhotoImage.Source = newValue == null ? null : ImageSource.FromStream(() => new MemoryStream((byte[])newValue)));
        public byte[] ImageBytes { get => (byte[])GetValue(ImageBytesProperty); set => SetValue(ImageBytesProperty, value); }

        public static readonly BindableProperty ButtonLayoutDirectionProperty =
            BindableProperty.Create(nameof(ButtonLayoutDirection), typeof(FlexDirection), typeof(PhotoPicker), FlexDirection.Row);
        public FlexDirection ButtonLayoutDirection { get => (FlexDirection)GetValue(ButtonLayoutDirectionProperty); set => SetValue(ButtonLayoutDirectionProperty, value); }

        public static readonly BindableProperty IsGalleryButtonShownProperty =
            BindableProperty.Create(nameof(IsGalleryButtonShown), typeof(bool), typeof(PhotoPicker), true);
        public bool IsGalleryButtonShown { get => (bool)GetValue(IsGalleryButtonShownProperty); set => SetValue(IsGalleryButtonShownProperty, value); }

        public PhotoPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// async void is used because this is an event handler. SetPhoto catches exceptions itself,
        /// so none reach the UI thread.
        /// </summary>
        async void CameraButton_Clicked(object sender, EventArgs e) => await SetPhoto(() => MediaPicker.CapturePhotoAsync());

        async void GalleryButton_Clicked(object sender, EventArgs e) => await SetPhoto(() => MediaPicker.PickPhotoAsync());

        /// <summary>
        /// A cancelled or failed pick leaves the current photo as it is.
        /// </summary>
        async Task SetPhoto(Func<Task<FileResult>> pick)
        {
            try
            {
                var file = await pick();
                // A null result means there is no file to read, so the photo stays as it is.
                if (file == null) return;
                using (var stream = await file.OpenReadAsync())
                using (var memory = new MemoryStream())
                {
                    // The file stream is copied into memory so that ToArray can produce the
                    // complete byte array once both streams are closed.
                    await stream.CopyToAsync(memory);
                    ImageBytes = memory.ToArray();
                }
            }
            catch (Exception) { }
        }
    }
}
