using Newtonsoft.Json;

namespace SafetyTraining.Models
{
    /// <summary>
    /// Answer of the sign-in authority's token endpoint (authorization-code and refresh-token
    /// grants). The id token's middle part carries the user's claims.
    /// </summary>
    public class MicrosoftAuthResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("id_token")]
        public string IdToken { get; set; }
    }
}
