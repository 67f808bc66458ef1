using Quararel.Xamarin.Controls;
using Syncfusion.XForms.Picker;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.MultiSelectComboBox;

namespace Quararel.Xamarin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropDownList : PrimaryControlBase
    {
        /// <summary>
        /// Holds all the required view model.
        /// </summary>
        private FieldDependencyParameter viewModel;
        public object[] ParentValues;

        public DropDownList(FieldDependencyParameter viewModel)
        {
            this.viewModel = viewModel;
            // Set before InitializeComponent so the field is marked as a dropdown data source
            // before any XAML setup runs.
            viewModel.Field.EntitySetRelationType = Common.EntitySetRelationType.DropdownDataSource;
            this.InitializeComponent();
            // The combo box's child at index 3 is taken to be a Label; if the template order
            // changes, the "as" cast yields null and ValueLabel is silently lost.
            this.ValueLabel = ((Syncfusion.XForms.ComboBox.SfComboBox)ValueView).Children[3] as Label;
            (this.ValueView as SfComboBox).Placeholder = this.Field.DisplayName;
            (ValueView as SfComboBox).Watermark = this.Field.DisplayName;
            (ValueView as SfComboBox).ShowDropDownButton = Field.IsSearchable;
            ValueView.ClearTextVisibility = false;
        }
        /// <summary>
        /// Parameterless constructor leaves viewModel unset, so the field-based setup is skipped.
        /// </summary>
        public DropDownList()
        {
            this.InitializeComponent();
        }
    }
}
