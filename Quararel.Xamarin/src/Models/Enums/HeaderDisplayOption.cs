namespace Quararel.Xamarin.Models.Enums
{
    /// <summary>
    /// Yes and No force the header label; every other value shows it when HeaderText has text
    /// (see PrimaryControlBase). In a TextBox, Placeholder shows the header text only as the placeholder.
    /// </summary>
    public enum HeaderDisplayOption
    {
        Auto,
        Yes,
        No,
        Top,
        LayoutLabel,
        Placeholder,
        None
    }
}
