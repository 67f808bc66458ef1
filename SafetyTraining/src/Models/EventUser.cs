/*
 * Row type for the attendees of a training event. TrainingEventId is left out of JSON, so it has
 * to be set locally when rows are saved, while the other shown fields map to short JSON keys.
 */
using Newtonsoft.Json;
using SafetyTraining.Converters;
using SQLite;

namespace SafetyTraining.Models
{
    [Table("trainingEventUsers")]
    public class EventUser
    {
        /// <summary>
        /// Local auto-increment key that is never sent in JSON. Attendees are looked up by event id
        /// and user id instead.
        /// </summary>
        [Column("id"), JsonIgnore, PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Column("te"), JsonIgnore, Indexed("trainingEventUsersIdx1", 1)]
        public int TrainingEventId { get; set; }

        [Column("tu"), JsonProperty("tu"), Indexed("trainingEventUsersIdx2", 1)]
        public int TrainingUserId { get; set; }

        [Column("f"), JsonProperty("f")]
        public string FirstName { get; set; }

        [Column("l"), JsonProperty("l")]
        public string LastName { get; set; }

        /// <summary>
        /// In SQL this is an int, and GetSignatures counts only the value 1 as selected.
        /// </summary>
        [Column("s"), JsonProperty("s"), JsonConverter(typeof(StringToIntJsonConverter))]
        public int Selected { get; set; }

        [Column("sf"), JsonProperty("sf")]
        public string SignatureFile { get; set; }
    }
}
