/*
 * Names the three colours a checkbox can be drawn in.
 */
namespace Quararel.Xamarin.Models.Enums
{
    public enum CheckboxColor
    {
        Dark,
        White,
        Green
    }
}
