using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CalteZa.Models
{
    /// <summary>
    /// Reads a colour sent as "#RRGGBB" (or "#AARRGGBB") text; a missing colour is Color.Default.
    /// </summary>
    public class HexColorConverter : JsonConverter<Color>
    {
        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string hex = reader.Value as string;
            return string.IsNullOrEmpty(hex) ? Color.Default : Color.FromHex(hex);
        }

        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            writer.WriteValue(value.IsDefault ? null : value.ToHex());
        }
    }
}
