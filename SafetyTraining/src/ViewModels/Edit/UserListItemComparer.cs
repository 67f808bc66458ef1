/*
 * An equality comparer for Enumerable.Except. Hash codes come from Value and Equals compares only
 * IsChecked, so two items match when they hash alike (in practice, the same Value) and share a
 * checked state. Items with a null Value never match.
 */
using System.Collections.Generic;
using Quararel.Xamarin.Models;

namespace SafetyTraining.ViewModels.Edit
{
    public class UserListItemComparer : CheckboxListItem, IEqualityComparer<CheckboxListItem>
    {
        public int GetHashCode(CheckboxListItem item)
        {
            if (item == null) return 0;
            return item.Value.GetHashCode();
        }

        public bool Equals(CheckboxListItem itemA, CheckboxListItem itemB)
        {
            if (itemA.Value == null || itemB.Value == null)
            {
                return false;
            }
            return itemA.IsChecked == itemB.IsChecked;
        }
    }
}
