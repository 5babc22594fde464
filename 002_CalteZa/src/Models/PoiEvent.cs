using System.Collections.Generic;

namespace CalteZa.Models
{
    /// <summary>
    /// The places and events found in an area.
    /// </summary>
    public class PoiEvent
    {
        public List<Poi> pois { get; set; }
        public List<EventOccurrence> events { get; set; }
    }
}
