using Newtonsoft.Json;
using SafetyTraining.Converters;
using SQLite;

namespace SafetyTraining.Models
{
    /// <summary>
    /// One flyout entry of the account's menu, as the service sends it and as the menu table
    /// stores it (the 1.5 migrator's columns rowId, t, a, au, o, oo).
    /// </summary>
    [Table("menu")]
    public class MenuItem
    {
        /// <summary>
        /// Local row number only; the service sends no id.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("rowId"), JsonIgnore]
        public int RowId { get; set; }

        [Column("t"), JsonProperty("t")]
        public string Title { get; set; }

        /// <summary>
        /// Picks the page: settings, toolboxtalks, employeetraining, manageusers or docs.
        /// </summary>
        [Column("a"), JsonProperty("a")]
        public string Action { get; set; }

        /// <summary>
        /// 1 when the entry needs a signed-in user.
        /// </summary>
        [Column("au"), JsonProperty("au"), JsonConverter(typeof(StringToIntJsonConverter))]
        public int Auth { get; set; }

        [Column("o"), JsonProperty("o")]
        public int Order { get; set; }

        /// <summary>
        /// Above 0 hides the entry while the app works offline.
        /// </summary>
        [Column("oo"), JsonProperty("oo"), JsonConverter(typeof(StringToIntJsonConverter))]
        public int OnlineOnly { get; set; }
    }
}
