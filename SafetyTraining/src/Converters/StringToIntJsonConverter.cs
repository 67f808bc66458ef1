using System;
using Newtonsoft.Json;

namespace SafetyTraining.Converters
{
    /// <summary>
    /// Reads an int that the service may send as a JSON number or as a string ("1"); null, blank
    /// or unparsable text gives 0.
    /// </summary>
    public class StringToIntJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(int);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Integer:
                    return Convert.ToInt32(reader.Value);
                case JsonToken.String:
                    int.TryParse((string)reader.Value, out int result);
                    return result;
                default:
                    return 0;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }
}
