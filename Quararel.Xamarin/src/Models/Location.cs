/*
 * A point given by Latitude and Longitude, each held as a double.
 */
namespace Quararel.Xamarin.Models
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
