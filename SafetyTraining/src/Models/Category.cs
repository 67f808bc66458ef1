/*
 * Row type for a SQLite "categories" table whose column names and JSON keys are the same short
 * letters.
 */
using Newtonsoft.Json;
using SQLite;

namespace SafetyTraining.Models
{
    [Table("categories")]
    public class Category
    {
        [PrimaryKey, Column("c"), JsonProperty("c")]
        public int CategoryId { get; set; }
        [Column("n"), JsonProperty("n")]
        public string Name { get; set; }
    }
}
