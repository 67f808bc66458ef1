using System.Net;
using System.Text.RegularExpressions;

namespace Quararel.Xamarin.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The web service answers its JSON inside an XML element; this drops every tag (the XML
        /// declaration included) and decodes the entities the XML format needed (&amp;amp;, &amp;lt;...).
        /// </summary>
        public static string RemoveXmlElements(this string text)
        {
            return WebUtility.HtmlDecode(Regex.Replace(text ?? string.Empty, "<[^>]*>", string.Empty)).Trim();
        }
    }
}
