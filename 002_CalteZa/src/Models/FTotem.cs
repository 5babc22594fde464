using Newtonsoft.Json;

namespace CalteZa.Models
{
    /// <summary>
    /// An exhibit totem as the live database keeps it under its Key: status 1 and id_player of the
    /// user holding it, or status 0 and id_player -1 while it is free.
    /// </summary>
    public class FTotem
    {
        [JsonIgnore]
        public string Key { get; set; }

        public int id { get; set; }
        public int id_player { get; set; }
        public string name { get; set; }
        public int status { get; set; }
        public int id_poi { get; set; }
        public string type { get; set; }
    }
}
