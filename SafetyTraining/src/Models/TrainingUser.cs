using Newtonsoft.Json;
using SafetyTraining.Converters;

namespace SafetyTraining.Models
{
    /// <summary>
    /// A person of the account: the signed-in user (login and settings answers) or an employee
    /// (user lists). Ids come as text; a TrainingUserId of "0" marks a new employee.
    /// </summary>
    public class TrainingUser
    {
        /// <summary>
        /// The user's id, or in a login answer one of "Invalid", "Invalid UUID", "New Device",
        /// "Invalid Access Code", "Account On Hold" and "Expired".
        /// </summary>
        [JsonProperty("u")]
        public string UserId { get; set; }

        [JsonProperty("tu")]
        public string TrainingUserId { get; set; }

        [JsonProperty("a")]
        public string AccountId { get; set; }

        [JsonProperty("un")]
        public string Username { get; set; }

        [JsonProperty("pw")]
        public string Password { get; set; }

        [JsonProperty("e")]
        public string Email { get; set; }

        [JsonProperty("f")]
        public string FirstName { get; set; }

        [JsonProperty("l")]
        public string LastName { get; set; }

        /// <summary>
        /// The device ids the service gives this user's phone and tablet.
        /// </summary>
        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("tuuid")]
        public string TabletUUID { get; set; }

        /// <summary>
        /// "Y" or "N".
        /// </summary>
        [JsonProperty("cs")]
        public string CanStartNewTrainings { get; set; }

        /// <summary>
        /// Comma-separated group ids, e.g. "3,7".
        /// </summary>
        [JsonProperty("ug")]
        public string UserGroups { get; set; }

        [JsonProperty("s"), JsonConverter(typeof(StringToIntJsonConverter))]
        public int Selected { get; set; }
    }
}
