using System;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// The phone's documents folder (on Android the app's files folder), created if missing.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public string DocumentFilePath => Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
    }
}
