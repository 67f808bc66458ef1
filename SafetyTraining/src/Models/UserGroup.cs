using Newtonsoft.Json;

namespace SafetyTraining.Models
{
    public class UserGroup
    {
        [JsonProperty("g")]
        public int GroupId { get; set; }

        [JsonProperty("n")]
        public string Name { get; set; }

        /// <summary>
        /// "1" when the group is invited to the meeting asked about, "0" otherwise.
        /// </summary>
        [JsonProperty("s")]
        public string Selected { get; set; }
    }
}
