/*
 * A check-box entry whose IsChecked setter raises PropertyChanged, which a CheckboxList listens to
 * in order to resync its SelectedItems.
 */
using Quararel.Xamarin.Models.Enums;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Quararel.Xamarin.Models
{
    public class CheckboxListItem : INotifyPropertyChanged
    {
        bool _IsChecked;

        public string Value { get; set; }
        public string Label { get; set; }
        public CheckboxColor Color { get; set; }

        /// <summary>
        /// Raises PropertyChanged, so a CheckboxList showing the item follows changes made in code.
        /// </summary>
        public bool IsChecked
        {
            get => _IsChecked;
            set
            {
                // Setting the same value again raises nothing, so listeners resync only on a real
                // change.
                if (_IsChecked == value) return;
                _IsChecked = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in "IsChecked" when the setter calls this without an argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
