namespace Quararel.Xamarin.Models
{
    // Read from the ad service's JSON array; field names are the property names: ImageUrl, Url.
    public class AdvertisementItem
    {
        public string ImageUrl { get; set; }
        public string Url { get; set; }
    }
}
