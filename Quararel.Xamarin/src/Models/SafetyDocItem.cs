namespace Quararel.Xamarin.Models
{
    // Read from the safety docs service's JSON array; field names are the property names: Name, Url.
    public class SafetyDocItem
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
