using Newtonsoft.Json;

namespace CalteZa.Models
{
    /// <summary>
    /// A type of place or of event; icon_map is its CaltezaFont glyph. Places and events number
    /// their types apart, so two types are the same when both id and kind match.
    /// </summary>
    public class PoiOrEventType
    {
        public int id { get; set; }
        public string name { get; set; }
        public string icon_map { get; set; }

        [JsonIgnore]
        public CaltezaType type { get; set; }

        public override bool Equals(object obj)
        {
            return obj is PoiOrEventType other && other.id == id && other.type == type;
        }

        public override int GetHashCode()
        {
            return id * 8 + (int)type;
        }
    }
}
