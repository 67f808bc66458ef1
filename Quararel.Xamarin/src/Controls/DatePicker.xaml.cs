/*
 * Code-behind that keeps a nullable DateTime in step with a date entry and a time entry. When Date
 * is set, ShowDate splits it into a day and a time of day for the two entries. When the user edits
 * either entry, UpdateDate builds Date again from those two entries. The clear button sets Date to
 * null.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// A captioned date (and, with IncludeTime, time) entry. Date is null once cleared.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePicker : PrimaryControlBase
    {
        /// <summary>
        /// Two-way by default, so user edits reach the bound property. Each new value is shown
        /// through ShowDate.
        /// </summary>
        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(DatePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((DatePicker)bindable).ShowDate());
        public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }

        /// <summary>
        /// With IncludeTime off, Date carries midnight.
        /// </summary>
        public static readonly BindableProperty IncludeTimeProperty =
            BindableProperty.Create(nameof(IncludeTime), typeof(bool), typeof(DatePicker), false);
        public bool IncludeTime { get => (bool)GetValue(IncludeTimeProperty); set => SetValue(IncludeTimeProperty, value); }

        public static readonly BindableProperty AllowValueToBeClearedProperty =
            BindableProperty.Create(nameof(AllowValueToBeCleared), typeof(bool), typeof(DatePicker), true);
        public bool AllowValueToBeCleared { get => (bool)GetValue(AllowValueToBeClearedProperty); set => SetValue(AllowValueToBeClearedProperty, value); }

        public DatePicker()
        {
            InitializeComponent();
        }

        void ShowDate()
        {
            // When Date is null, the entries keep the last values they showed, so clearing the
            // date does not blank them.
            if (Date == null) return;
            DateEntry.Date = Date.Value.Date;
            TimeEntry.Time = Date.Value.TimeOfDay;
        }

        /// <summary>
        /// Adds the chosen time only when IncludeTime is on. For example, with the time entry at
        /// 14:30 and IncludeTime off, Date becomes the chosen day at 00:00. Setting Date here calls
        /// ShowDate, which writes the same values back into the entries.
        /// </summary>
        void UpdateDate() => Date = DateEntry.Date.Date + (IncludeTime ? TimeEntry.Time : TimeSpan.Zero);

        void DateEntry_DateSelected(object sender, DateChangedEventArgs e) => UpdateDate();

        void TimeEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to the time are ignored while IncludeTime is off, so Date keeps midnight.
            if (e.PropertyName == nameof(TimePicker.Time) && IncludeTime)
                UpdateDate();
        }

        /// <summary>
        /// The entries keep their values, so the next date or time pick builds Date from those
        /// values again.
        /// </summary>
        void ClearButton_Clicked(object sender, EventArgs e) => Date = null;
    }
}
