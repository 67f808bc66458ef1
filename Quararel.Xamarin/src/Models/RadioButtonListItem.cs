/*
 * One radio button choice, pairing a Value string with a Label string.
 */
namespace Quararel.Xamarin.Models
{
    public class RadioButtonListItem
    {
        public string Value { get; set; }
        public string Label { get; set; }
    }
}
