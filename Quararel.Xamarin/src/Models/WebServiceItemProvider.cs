/*
 * Fetches one list of T per call. GetAll posts the stored keys, form-encoded, to the stored
 * address, removes XML elements from the answer with RemoveXmlElements, and deserializes what is
 * left as a JSON array of T. The two concrete classes only fix T, so each meets its provider
 * interface through the shared GetAll.
 */
using Newtonsoft.Json;
using Quararel.Xamarin.Extensions;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Quararel.Xamarin.Models
{
    /// <summary>
    /// Posts its keys as form fields to the service address and reads the JSON array the service
    /// answers inside an XML element.
    /// </summary>
    public abstract class WebServiceItemProvider<T>
    {
        readonly string _Url;
        readonly Dictionary<string, string> _Keys;

        protected WebServiceItemProvider(string url, Dictionary<string, string> keys)
        {
            _Url = url;
            _Keys = keys;
        }

        public async Task<List<T>> GetAll()
        {
            using (var http = new HttpClient())
            {
                // A new HttpClient is made for each call and disposed when the using block ends.
                var response = await http.PostAsync(_Url, new FormUrlEncodedContent(_Keys));
                // A non-success status throws HttpRequestException here, so callers such as
                // SafetyDocsPage must catch it.
                response.EnsureSuccessStatusCode();
                var json = (await response.Content.ReadAsStringAsync()).RemoveXmlElements();
                // A JSON null makes DeserializeObject return null, and the ?? turns that into an
                // empty list.
                return JsonConvert.DeserializeObject<List<T>>(json) ?? new List<T>();
            }
        }
    }

    public class WebServiceAdvertisementProvider : WebServiceItemProvider<AdvertisementItem>, IAdvertisementProvider
    {
        public WebServiceAdvertisementProvider(string url, Dictionary<string, string> keys) : base(url, keys) { }
    }

    public class WebServiceSafetyDocItemProvider : WebServiceItemProvider<SafetyDocItem>, ISafetyDocItemProvider
    {
        public WebServiceSafetyDocItemProvider(string url, Dictionary<string, string> keys) : base(url, keys) { }
    }
}
