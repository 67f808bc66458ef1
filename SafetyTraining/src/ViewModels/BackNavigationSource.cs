namespace SafetyTraining.ViewModels
{
    /// <summary>
    /// What asked to go back: the device's back button or the Shell's back button.
    /// </summary>
    public enum BackNavigationSource
    {
        HardwareButton,
        ShellNavigation
    }
}
