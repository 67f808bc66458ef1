namespace Quararel.Xamarin.Controls
{
    public interface IFileHelper
    {
        /// <summary>
        /// The folder where the app keeps its documents.
        /// </summary>
        string DocumentFilePath { get; }
    }
}
