using Quararel.Xamarin.Models;
using Xamarin.Forms;

namespace Quararel.Xamarin.Templates
{
    /// <summary>
    /// Items with a Detail get the two-line template, all others the single-line one.
    /// </summary>
    public class DropDownListItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SingleLineTemplate { get; set; }
        public DataTemplate TwoLineTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is DropDownListItem listItem && !string.IsNullOrEmpty(listItem.Detail) ? TwoLineTemplate : SingleLineTemplate;
        }
    }
}
