using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// A WebView showing the PDF at Uri (a web address or a local file path); an empty Uri shows nothing.
    /// </summary>
    public class PdfWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(PdfWebView), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((PdfWebView)bindable).Source = string.IsNullOrEmpty((string)newValue) ? null : new UrlWebViewSource { Url = (string)newValue });

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }
    }
}
