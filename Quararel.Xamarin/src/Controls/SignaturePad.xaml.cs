/*
 * Wraps a signature-drawing control with Clear and Accept commands and turns an accepted signature
 * into a fixed-size image. Accept asks the pad to save, and its Saved event renders the result
 * onto a white SignatureWidth by SignatureHeight canvas, storing the encoded bytes in ImageBytes.
 * A chain of property callbacks then runs from ImageBytes to ImageSource to ShowImage, and
 * ShowImage refreshes the can-execute state of both commands. _HasStrokes, set by stroke events
 * and reset by the pad's Cleared event, works with ShowImage to decide which command is enabled.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Syncfusion.XForms.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Quararel.Xamarin.Extensions;

namespace Quararel.Xamarin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignaturePad : PrimaryControlBase
    {
        /// <summary>
        /// True once a stroke starts and false again only when the pad raises Cleared; both
        /// can-execute checks read it.
        /// </summary>
        private bool _HasStrokes;
        public SignaturePad()
        {
            // The commands are created before InitializeComponent because their properties are
            // get-only with no change notification, so XAML bindings read during initialization
            // need them already set.
            ClearCommand = new Command(() => Clear(), () => CanClear());
            AcceptCommand = new Command(() => Accept(), () => CanAccept());
            InitializeComponent();
        }

        public static void ImageSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SignaturePad)bindable).UpdateImageShown();
        }

        /// <summary>
        /// Private, and set only through the ImageBytes callback; each change recomputes ShowImage.
        /// </summary>
        readonly static BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource),
                                                                    typeof(ImageSource),
                                                                    typeof(SignaturePad),
                                                                    null,
                                                                    BindingMode.OneWayToSource, null, ImageSourcePropertyChanged);

        public ImageSource ImageSource {
            get => (ImageSource)GetValue(ImageSourceProperty);
            private set => SetValue(ImageSourceProperty, value);
        }


        public static readonly BindableProperty ImageBytesProperty = BindableProperty.Create(
         propertyName: nameof(ImageBytes),
         returnType: typeof(byte[]),
         declaringType: typeof(SignaturePad),
         defaultBindingMode: BindingMode.OneWay,
         validateValue: null,
         propertyChanged: ImageBytesPropertyChanged);

        /// <summary>
        /// Null bytes hide the image by clearing ImageSource; any other array becomes a
        /// stream-backed source.
        /// </summary>
        private static void ImageBytesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SignaturePad pad = (SignaturePad)bindable;

            if (newValue == null)
                pad.ImageSource = null;
            else
            {
                var bytes = (byte[])newValue;
                // Each request of the image source gets a fresh stream over the bytes.
                pad.ImageSource = ImageSource.FromStream(() => new MemoryStream(bytes));
            }
        }

        public byte[] ImageBytes {
            get { return (byte[])GetValue(ImageBytesProperty); }
            set { SetValue(ImageBytesProperty, value); }
        }

        private static void ShowImagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SignaturePad)bindable).UpdateCanExecuteOnCommands();
        }
        public readonly static BindableProperty ShowImageProperty = BindableProperty.Create(nameof(ShowImage),
                                                                    typeof(bool),
                                                                    typeof(SignaturePad),
                                                                    null,
                                                                    BindingMode.OneWayToSource, null, ShowImagePropertyChanged);
        public bool ShowImage
        {
            get => (bool)GetValue(ShowImageProperty);
            private set => SetValue(ShowImageProperty, value);
        }

        public Command ClearCommand { get; }

        public Command AcceptCommand { get; }

        public static readonly BindableProperty SignatureHeightProperty = BindableProperty.Create(
    propertyName: nameof(SignatureHeight),
    returnType: typeof(int),
    declaringType: typeof(SignaturePad),
    defaultValue: 90,
    defaultBindingMode: BindingMode.OneWayToSource);

        public int SignatureHeight {
            get { return (int)GetValue(SignatureHeightProperty); }
            set { SetValue(SignatureHeightProperty, value); }
        }

        public static readonly BindableProperty SignatureWidthProperty = BindableProperty.Create(
nameof(SignatureWidth),
returnType: typeof(int),
declaringType: typeof(SignaturePad),
defaultValue: 320,
defaultBindingMode: BindingMode.OneWayToSource);

        public int SignatureWidth {
            get { return (int)GetValue(SignatureWidthProperty); }
            set { SetValue(SignatureWidthProperty, value); }
        }

        /// <summary>
        /// Clear is enabled while there is ink or a saved image, for example right after Accept,
        /// when ShowImage has become true.
        /// </summary>
        private bool CanClear() => _HasStrokes || ShowImage;
        private void Clear()
        {
            SFSig.Clear();
            // Dropping ImageBytes clears ImageSource, which sets ShowImage to false via its change
            // callback, bringing the drawing area back.
            ImageBytes = null;
            UpdateCanExecuteOnCommands();
            OnSignatureCleared();
        }
        public event EventHandler<EventArgs> SignatureCleared;
        protected void OnSignatureCleared() => SignatureCleared?.Invoke(this, new EventArgs());

        /// <summary>
        /// Accept needs ink and no saved image shown, so it turns off once an accepted image
        /// appears and stays off until Clear.
        /// </summary>
        private bool CanAccept() => _HasStrokes && !ShowImage;
        private void Accept() => SFSig.Save();

        private void UpdateImageShown() => ShowImage = ImageSource != null;

        private void SFSig_StrokeStarted(object sender, CancelEventArgs e)
        {
            _HasStrokes = true;
            UpdateCanExecuteOnCommands();
        }

        private void UpdateCanExecuteOnCommands()
        {
            // Runs on the main thread because it is reached from property callbacks that can
            // follow the awaited save, and CanExecuteChanged listeners may update UI.
            Device.BeginInvokeOnMainThread(() =>
            {
                ClearCommand.ChangeCanExecute();
                AcceptCommand.ChangeCanExecute();
            }
            );
        }

        /// <summary>
        /// async void because event handlers return void; the work happens in CreateFinalImage.
        /// </summary>
        private async void SFSig_Saved(object sender, EventArgs e) => await CreateFinalImage(SFSig.ImageSource);
        private async Task CreateFinalImage(ImageSource imageSource)
        {
            // Any exception is swallowed, so a failed render leaves ImageBytes as it was; a null
            // source does nothing.
            try
            {
                if (imageSource != null)
                {
                    using SkiaSharp.SKBitmap bmp = await imageSource.GetSKBitmapAsync();
                    // The target rect is always 0,0 to SignatureWidth by SignatureHeight (320 by
                    // 90 by default), and DrawBitmap stretches the whole bitmap into it, so a 640
                    // by 360 capture is scaled by 0.5 across and 0.25 down, with no aspect ratio
                    // kept.
                    SkiaSharp.SKImageInfo info = new SkiaSharp.SKImageInfo(SignatureWidth, SignatureHeight);
                    using SkiaSharp.SKPaint paint = new SkiaSharp.SKPaint() { IsAntialias = true, FilterQuality = SkiaSharp.SKFilterQuality.High };
                    using var surface = SkiaSharp.SKSurface.Create(info);
                    SkiaSharp.SKCanvas canvas = surface.Canvas;
                    // The white fill gives the result an opaque background behind the ink.
                    canvas.Clear(SkiaSharp.SKColors.White);
                    canvas.DrawBitmap(bmp, info.Rect, paint);
                    canvas.Flush();
                    using SkiaSharp.SKImage skImage = surface.Snapshot();
                    // Setting ImageBytes starts the callback chain that shows the image and
                    // refreshes the commands.
                    ImageBytes = skImage.GetBytes();
                }
            }
            catch (Exception) { }
        }

        private void SFSig_Cleared(object sender, EventArgs e)
        {
            // Resetting the ink flag turns Accept off until a new stroke starts.
            _HasStrokes = false;
            UpdateCanExecuteOnCommands();
        }
    }
}
