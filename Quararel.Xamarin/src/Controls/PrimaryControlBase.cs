/*
 * Base StackLayout for controls that share a header and an error state, exposed as bindable
 * properties. HeaderText and HeaderDisplay both route changes into SetHeaderDisplay, which
 * recomputes IsHeaderVisible. ErrorMessage changes recompute HasError, using the current
 * ShowErrorMessages value. IsHeaderVisible and HasError have private setters, so bindings can only
 * read the derived results.
 */
using Quararel.Xamarin.Models.Enums;
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    public class PrimaryControlBase : StackLayout
    {
        /// <summary>
        /// Defaults to TwoWay binding. Each change reruns SetHeaderDisplay so Auto mode can react
        /// to the new text.
        /// </summary>
        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(PrimaryControlBase), string.Empty, BindingMode.TwoWay, propertyChanged: HeaderTextPropertyChanged);
        private static void HeaderTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (PrimaryControlBase)bindable;
            control.SetHeaderDisplay();
        }
        public string HeaderText
        {
            get => (string)base.GetValue(HeaderTextProperty);
            set => base.SetValue(HeaderTextProperty, value);
        }

        public static readonly BindableProperty HeaderDisplayProperty =
            BindableProperty.Create(nameof(HeaderDisplay), typeof(HeaderDisplayOption), typeof(PrimaryControlBase), HeaderDisplayOption.Auto, propertyChanged: HeaderDisplayPropertyChanged);
        private static void HeaderDisplayPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var control = (PrimaryControlBase)bindable;
            control.SetHeaderDisplay();
        }
        public HeaderDisplayOption HeaderDisplay
        {
            get => (HeaderDisplayOption)base.GetValue(HeaderDisplayProperty);
            set => base.SetValue(HeaderDisplayProperty, value);
        }


        /// <summary>
        /// There is no change callback, and only SetHeaderDisplay writes this value. The default of
        /// false matches Auto mode with the default empty header text.
        /// </summary>
        public static readonly BindableProperty IsHeaderVisibleProperty =
            BindableProperty.Create(nameof(IsHeaderVisible), typeof(bool), typeof(PrimaryControlBase), false);

        public bool IsHeaderVisible
        {
            get => (bool)base.GetValue(IsHeaderVisibleProperty);
            private set => base.SetValue(IsHeaderVisibleProperty, value);
        }

        /// <summary>
        /// Yes and No ignore the text. Auto, and any enum value not listed, shows the header only
        /// for non-blank text. For example, "Name" gives true, while "  " or null gives false.
        /// </summary>
        private void SetHeaderDisplay()
        {
            switch(HeaderDisplay)
            {
                case HeaderDisplayOption.Yes:
                    IsHeaderVisible = true;
                    break;
                case HeaderDisplayOption.No:
                    IsHeaderVisible = false;
                    break;
                case HeaderDisplayOption.Auto:
                default:
                    IsHeaderVisible = !string.IsNullOrWhiteSpace(HeaderText);
                    break;
            }
        }

        public static readonly BindableProperty ErrorMessageProperty =
            BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(PrimaryControlBase), null, BindingMode.OneWay, propertyChanged: ErrorMessagePropertyChanged);
        private static void ErrorMessagePropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var control = (PrimaryControlBase)bindable;
            // Example: with ShowErrorMessages true, "Required" sets HasError to true. With null or
            // whitespace, or with ShowErrorMessages false, it is set to false.
            control.HasError = control.ShowErrorMessages && !string.IsNullOrWhiteSpace((string)newValue);
        }
        public string ErrorMessage
        {
            get => (string)base.GetValue(ErrorMessageProperty);
            set => base.SetValue(ErrorMessageProperty, value);
        }

        public static readonly BindableProperty HasErrorProperty =
            BindableProperty.Create(nameof(HasError), typeof(bool), typeof(PrimaryControlBase), false, BindingMode.OneWay);
        public bool HasError
        {
            get => (bool)base.GetValue(HasErrorProperty);
            private set => base.SetValue(HasErrorProperty, value);
        }

        /// <summary>
        /// Defaults to true, so error messages set HasError unless a caller turns this off.
        /// </summary>
        public static readonly BindableProperty ShowErrorMessagesProperty =
            BindableProperty.Create(nameof(ShowErrorMessages), typeof(bool), typeof(PrimaryControlBase), true, BindingMode.OneWay);
        public bool ShowErrorMessages
        {
            get => (bool)base.GetValue(ShowErrorMessagesProperty);
            set => base.SetValue(ShowErrorMessagesProperty, value);
        }
    }
}
