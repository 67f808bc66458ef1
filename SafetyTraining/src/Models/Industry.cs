/*
 * Row type for a SQLite "industries" table whose column names and JSON keys are the same short
 * letters.
 */
using Newtonsoft.Json;
using SQLite;

namespace SafetyTraining.Models
{
    [Table("industries")]
    public class Industry
    {
        [PrimaryKey, Column("i"), JsonProperty("i")]
        public int IndustryId { get; set; }
        [Column("n"), JsonProperty("n")]
        public string Name { get; set; }
    }
}
