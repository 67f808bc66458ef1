// Stands in for Xamarin.Essentials on the phone: the browser's part of a web sign-in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class WebAuthenticator
    {
        /// <summary>
        /// Opens the authorize address as the browser would and waits for the redirect to the callback address;
        /// any other answer, or none, leaves the user in the browser, who gives up (TaskCanceledException, as when
        /// the browser is closed).
        /// </summary>
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            Uri location;
            try
            {
                using HttpResponseMessage response = await client.GetAsync(url);
                location = response.Headers.Location;
            }
            catch (HttpRequestException e)
            {
                throw new TaskCanceledException("The browser could not load " + url, e);
            }
            if (location == null || !location.IsAbsoluteUri || !location.AbsoluteUri.StartsWith(callbackUrl.AbsoluteUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
            {
                throw new TaskCanceledException("The sign-in page did not return to " + callbackUrl);
            }
            return new WebAuthenticatorResult(location);
        }
    }

    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(Uri uri)
        {
            foreach (string part in new[] { uri.Query, uri.Fragment })
            {
                foreach (string pair in part.TrimStart('?', '#').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    Properties[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : string.Empty;
                }
            }
        }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
