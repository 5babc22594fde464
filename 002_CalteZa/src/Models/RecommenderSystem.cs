using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CalteZa.Models
{
    /// <summary>
    /// The recommender's answer for a user.
    /// </summary>
    public class RecommenderSystem
    {
        public List<Recommendation> recommendations { get; set; }
    }

    /// <summary>
    /// A recommended place: icon is its image's URL.
    /// </summary>
    public class Recommendation
    {
        public string name { get; set; }
        public string icon { get; set; }

        [JsonConverter(typeof(HexColorConverter))]
        public Color color { get; set; }
    }
}
