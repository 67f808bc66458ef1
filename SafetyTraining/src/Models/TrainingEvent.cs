using Newtonsoft.Json;
using SQLite;

namespace SafetyTraining.Models
{
    /// <summary>
    /// A training meeting as the service sends it and as the trainingEvents table keeps it for
    /// offline use.
    /// </summary>
    [Table("trainingEvents")]
    public class TrainingEvent
    {
        [PrimaryKey, Column("te"), JsonProperty("te")]
        public int TrainingEventId { get; set; }

        [Column("t"), JsonProperty("t")]
        public string Title { get; set; }

        [Column("d"), JsonProperty("d")]
        public string Description { get; set; }

        /// <summary>
        /// Kept as text, "MM-dd-yyyy".
        /// </summary>
        [Column("md"), JsonProperty("md")]
        public string MeetingDate { get; set; }

        [Column("lo"), JsonProperty("lo")]
        public string Location { get; set; }

        [Column("p"), JsonProperty("p")]
        public string Project { get; set; }

        [Column("n"), JsonProperty("n")]
        public string Notes { get; set; }

        /// <summary>
        /// O scheduled, S in progress, C completed.
        /// </summary>
        [Column("st"), JsonProperty("st")]
        public string Status { get; set; }

        /// <summary>
        /// From the service: the photo's path relative to its base address. Stored: a file name
        /// in the photos folder.
        /// </summary>
        [Column("pf"), JsonProperty("pf")]
        public string PictureFile { get; set; }

        /// <summary>
        /// From the service: PDF addresses. Stored: file names in the photos folder.
        /// </summary>
        [Column("fn"), JsonProperty("fn")]
        public string FileName { get; set; }

        [Column("fs"), JsonProperty("fs")]
        public string SpanishFileName { get; set; }

        [Column("sl"), JsonProperty("sl")]
        public string SecondLanguage { get; set; }

        /// <summary>
        /// Local only: 1 when the stored copy has changes not yet synced.
        /// </summary>
        [Column("m"), JsonIgnore]
        public int Modified { get; set; }

        /// <summary>
        /// Shown by the training search only; not stored.
        /// </summary>
        [Ignore, JsonProperty("ct")]
        public string TrainingCourseType { get; set; }

        [Ignore, JsonProperty("tn")]
        public string TrainerName { get; set; }

        [Ignore, JsonProperty("dw")]
        public string DayOfWeekName { get; set; }
    }
}
