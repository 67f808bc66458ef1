/*
 * Code-behind for a captioned text input whose controls come from its XAML. Its bindable
 * properties hold the text, return-key command and type, keyboard, length limit and multiline
 * choice. The caption row is hidden when IsHeaderVisible is off, or when HeaderDisplay is
 * Placeholder, in which case the caption appears only as the placeholder. ShowHeader applies this
 * rule once after InitializeComponent and again whenever either of the two header properties
 * changes.
 */
using Quararel.Xamarin.Models.Enums;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// A captioned text entry (an editor when IsMultiline). HeaderText is also the placeholder;
    /// with HeaderDisplay Placeholder it is shown only there.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextBox : PrimaryControlBase
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TextBox), null, BindingMode.TwoWay);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public static readonly BindableProperty ReturnCommandProperty =
            BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(TextBox), null);
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }

        public static readonly BindableProperty ReturnTypeProperty =
            BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(TextBox), ReturnType.Default);
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }

        public static readonly BindableProperty KeyboardLayoutProperty =
            BindableProperty.Create(nameof(KeyboardLayout), typeof(Keyboard), typeof(TextBox), Keyboard.Default);
        public Keyboard KeyboardLayout { get => (Keyboard)GetValue(KeyboardLayoutProperty); set => SetValue(KeyboardLayoutProperty, value); }

        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(TextBox), int.MaxValue);
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }

        public static readonly BindableProperty IsMultilineProperty =
            BindableProperty.Create(nameof(IsMultiline), typeof(bool), typeof(TextBox), false);
        public bool IsMultiline { get => (bool)GetValue(IsMultilineProperty); set => SetValue(IsMultilineProperty, value); }

        /// <summary>
        /// Shows the entry's clear button while editing.
        /// </summary>
        public static readonly BindableProperty AllowValueToBeClearedProperty =
            BindableProperty.Create(nameof(AllowValueToBeCleared), typeof(bool), typeof(TextBox), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((TextBox)bindable).TextEntry.ClearButtonVisibility = (bool)newValue ? ClearButtonVisibility.WhileEditing : ClearButtonVisibility.Never);
        /// <summary>
        /// The change callback runs only when the value actually changes. While it stays at its
        /// default of false, the entry keeps whatever clear-button setting its XAML gives it.
        /// </summary>
        public bool AllowValueToBeCleared { get => (bool)GetValue(AllowValueToBeClearedProperty); set => SetValue(AllowValueToBeClearedProperty, value); }

        public TextBox()
        {
            InitializeComponent();
            ShowHeader();
        }

        /// <summary>
        /// IsHeaderVisible and HeaderDisplay are not declared here, so their changes are caught by
        /// name in this override.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsHeaderVisible) || propertyName == nameof(HeaderDisplay))
                ShowHeader();
        }

        /// <summary>
        /// For example, IsHeaderVisible true with HeaderDisplay Placeholder hides the row, while
        /// any other HeaderDisplay shows it. IsHeaderVisible false always hides the row.
        /// </summary>
        void ShowHeader()
        {
            // HeaderStackLayout is null until InitializeComponent runs. Property changes raised
            // before then are skipped here, and the constructor's call afterwards applies them.
            if (HeaderStackLayout != null)
                HeaderStackLayout.IsVisible = IsHeaderVisible && HeaderDisplay != HeaderDisplayOption.Placeholder;
        }
    }
}
