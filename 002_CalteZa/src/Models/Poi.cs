using System.Collections.Generic;
using System.Linq;

namespace CalteZa.Models
{
    /// <summary>
    /// A point of interest; its detail carries the buildings with the rooms' adjacencies, the
    /// artefacts (cho) and the related events.
    /// </summary>
    public class Poi : PoiOrEvent
    {
        public List<Building> buildings { get; set; }
        public List<Artefact> cho { get; set; }
        public List<EventOccurrence> events { get; set; }

        /// <summary>
        /// True when some room of the place says which rooms it leads to, so that an indoor route
        /// can be computed.
        /// </summary>
        public bool hasAdjacency()
        {
            return buildings != null && buildings.Any(b => b.floors != null && b.floors.Any(f => f.rooms != null
                && f.rooms.Any(r => r.adjacency != null && r.adjacency.Count > 0)));
        }
    }
}
