/*
 * Gives alternating row looks by choosing between two templates from the item's position in the
 * ListView's items source.
 */
using System.Collections;
using Xamarin.Forms;

namespace SafetyTraining.Templates
{
    public class ListViewAlternatingTemplateSelector : DataTemplateSelector
    {
        public DataTemplate UnevenTemplate { get; set; }
        public DataTemplate EvenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (container is ListView listView)
            {
                if (listView.ItemsSource is IList items)
                {
                    // Indexes 0 and 2 get EvenTemplate and 1 gets UnevenTemplate. An item not in
                    // the list gives -1, and -1 % 2 is -1 in C#, so it gets UnevenTemplate.
                    var index = items.IndexOf(item);
                    return index % 2 == 0 ? this.EvenTemplate : this.UnevenTemplate;
                }
            }
            // Reached when the container is not a ListView or its source is not an IList.
            return null;
        }
    }
}
