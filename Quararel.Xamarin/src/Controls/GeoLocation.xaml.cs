namespace Quararel.Xamarin.Controls
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class GeoLocation : PrimaryControlBase
    {
        /// <summary>
        /// A tap toggles between these two captions, according to whether Coordinates is set.
        /// </summary>
        private const string AddGeoLocation = "Add Geo Tag";
        private const string RemoveGeoLocation = "Remove Geo Tag";

        public static readonly global::Xamarin.Forms.BindableProperty CoordinatesProperty = 
            global::Xamarin.Forms.BindableProperty.Create(
                "Coordinates", 
                typeof(global::Quararel.Xamarin.Models.Location), 
                typeof(global::Quararel.Xamarin.Controls.GeoLocation), 
                default(global::Quararel.Xamarin.Models.Location), 
                propertyChanged: CoordinatesPropertyChanged);
        
        static void CoordinatesPropertyChanged(global::Xamarin.Forms.BindableObject bindable, object oldValue, object newValue)
        {
            global::Quararel.Xamarin.Controls.GeoLocation self = (global::Quararel.Xamarin.Controls.GeoLocation)bindable;
            // Any change, a binding's included, resyncs pin and caption, so they follow
            // Coordinates however it is set.
            self.ShowPin((global::Quararel.Xamarin.Models.Location)newValue);
        }
        
        public global::Quararel.Xamarin.Models.Location Coordinates
        {
            get
            {
                return (global::Quararel.Xamarin.Models.Location)GetValue(global::Quararel.Xamarin.Controls.GeoLocation.CoordinatesProperty);
            }
            set
            {
                SetValue(global::Quararel.Xamarin.Controls.GeoLocation.CoordinatesProperty, value);
            }
        }
        
        public static readonly global::Xamarin.Forms.BindableProperty MapUrlProperty = 
            global::Xamarin.Forms.BindableProperty.Create(
                "MapUrl", 
                typeof(string), 
                typeof(global::Quararel.Xamarin.Controls.GeoLocation), 
                default(string), 
                propertyChanged: MapUrlPropertyChanged);
        
        static void MapUrlPropertyChanged(global::Xamarin.Forms.BindableObject bindable, object oldValue, object newValue)
        {
            global::Quararel.Xamarin.Controls.GeoLocation self = (global::Quararel.Xamarin.Controls.GeoLocation)bindable;
            // A null URL hides the map; any other string, even an empty one, is loaded and shown.
            self.ShowMap((string)newValue);
        }
        
        public string MapUrl
        {
            get
            {
                return (string)GetValue(global::Quararel.Xamarin.Controls.GeoLocation.MapUrlProperty);
            }
            set
            {
                SetValue(global::Quararel.Xamarin.Controls.GeoLocation.MapUrlProperty, value);
            }
        }

        public GeoLocation()
        {
            InitializeComponent();
        }

        private async void FrameBorder_Tapped(object sender, global::System.EventArgs e)
        {
            // A tap with no coordinates fetches a location; a tap with coordinates clears them.
            if (Coordinates == null)
            {
                // SetLocation catches every exception itself, so none escapes this async void
                // handler.
                await SetLocation();
            }
            else
            {
                ClearLocation();
            }
        }

        private void ClearLocation()
        {
            // Setting null already resets pin and caption through the property callback.
            Coordinates = null;
            AddGeoTagLabel.Text = AddGeoLocation;
            SetPinToRed();
        }

        private void SetPinToRed()
        {
            PinImage.Source = global::Xamarin.Forms.ImageSource.FromResource("Quararel.Xamarin.Images.LocationPinRed.png");
        }

        private void SetPinToGreen()
        {
            PinImage.Source = global::Xamarin.Forms.ImageSource.FromResource("Quararel.Xamarin.Images.LocationPinGreen.png");
        }

        private async global::System.Threading.Tasks.Task SetLocation()
        {
            try
            {
                // Only the cached last-known fix is read and no new fix is requested, so this
                // returns null on a device that hasn't located itself yet.
                global::Xamarin.Essentials.Location location = await global::Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                {
                    // Coordinates stay null and the pin stays red, so the next tap tries again.
                    AddGeoTagLabel.Text = "Failed to get location for unknown reason.";
                    return;
                }
                // Only latitude and longitude are kept; altitude, accuracy and timestamp are
                // dropped.
                Coordinates = new global::Quararel.Xamarin.Models.Location { Latitude = location.Latitude, Longitude = location.Longitude };
                SetPinToGreen();
                AddGeoTagLabel.Text = RemoveGeoLocation;
            }
            catch (global::Xamarin.Essentials.FeatureNotSupportedException ex)
            {
                // Each failure replaces the caption with its message and leaves Coordinates
                // unchanged, so another tap retries.
                AddGeoTagLabel.Text = "Your device does not support geo tagging." + ex.Message;
            }
            catch (global::Xamarin.Essentials.FeatureNotEnabledException ex)
            {
                AddGeoTagLabel.Text = "Geo tagging is not enabled - " + ex.Message;
            }
            catch (global::Xamarin.Essentials.PermissionException ex)
            {
                AddGeoTagLabel.Text = "Geo tag is not permissioned - " + ex.Message;
            }
            catch (global::System.Exception ex)
            {
                // Must stay last: C# rejects a general catch placed before more specific ones.
                AddGeoTagLabel.Text = "Location services failed - " + ex.Message;
            }
        }

        private void ShowPin(global::Quararel.Xamarin.Models.Location location)
        {
            if (location != null)
            {
                SetPinToGreen();
                AddGeoTagLabel.Text = RemoveGeoLocation;
                return;
            }
            SetPinToRed();
            AddGeoTagLabel.Text = AddGeoLocation;
        }

        private void ShowMap(string url)
        {
            if (url == null)
            {
                MapWebView.IsVisible = false;
                return;
            }
            // The string converts implicitly to a URL web view source.
            MapWebView.Source = url;
            MapWebView.IsVisible = true;
        }
    }
}
