using Newtonsoft.Json;

namespace SafetyTraining.Models
{
    public class ToolBoxTalk
    {
        [JsonProperty("tb")]
        public int ToolBoxTalkId { get; set; }

        [JsonProperty("t")]
        public string Title { get; set; }

        /// <summary>
        /// Language code of FileNameSpanish, e.g. "ES"; blank when the talk has one language.
        /// </summary>
        [JsonProperty("sl")]
        public string SecondLanguage { get; set; }

        /// <summary>
        /// PDF addresses: absolute, or relative to the service's base address.
        /// </summary>
        [JsonProperty("fn")]
        public string FileName { get; set; }

        [JsonProperty("fs")]
        public string FileNameSpanish { get; set; }
    }
}
