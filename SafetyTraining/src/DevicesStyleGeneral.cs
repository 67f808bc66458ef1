namespace SafetyTraining {
    /// <summary>
    ///DevicesStyleGeneral
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("DevicesStyleGeneral.xaml")]
    public partial class DevicesStyleGeneral : global::Xamarin.Forms.ResourceDictionary {
        
        public DevicesStyleGeneral() {
            // Styles come from InitializeComponent (DevicesStyleGeneral.Styles.cs); without it this
            // dictionary stays empty.
            this.InitializeComponent();
        }
    }
}
