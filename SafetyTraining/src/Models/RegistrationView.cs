using Newtonsoft.Json;

namespace SafetyTraining.Models
{
    /// <summary>
    /// Sign-up form sent to CreateTrainingAccount (inside a one-element array in "jsonObj") and
    /// echoed back as the answer's ResponseData.
    /// </summary>
    public class RegistrationView
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("company")]
        public string Company { get; set; }

        [JsonProperty("address1")]
        public string Address1 { get; set; }

        [JsonProperty("address2")]
        public string Address2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("zip")]
        public string ZipCode { get; set; }

        [JsonProperty("phone")]
        public string PhoneNumber { get; set; }
    }
}
