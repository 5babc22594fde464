using System.Collections.Generic;
using System.Linq;

namespace CalteZa.Models
{
    /// <summary>
    /// What a place is made of, from the building down to the showcase: each has its texts,
    /// images, cover and icon like an Artefact.
    /// </summary>
    public class StructureElement
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<Content> contents { get; set; }
        public List<FileSource> images { get; set; }
        public FileSource cover { get; set; }
        public FileSource icon { get; set; }
    }

    public class Building : StructureElement
    {
        public List<Floor> floors { get; set; }

        /// <summary>
        /// The graph of the building's rooms for the shortest-path service: a room's adjacency
        /// gives an edge towards each room of this building it leads to (stairs lead to other
        /// floors); unless oriented, every edge is also walked backwards.
        /// </summary>
        public RGraph createGraph(bool oriented, int sourceRoomId, int destinationRoomId)
        {
            List<Room> rooms = (floors ?? new List<Floor>()).Where(f => f.rooms != null).SelectMany(f => f.rooms).ToList();
            var graph = new RGraph { source = sourceRoomId, destination = destinationRoomId };
            var edges = new HashSet<(int, int)>();
            foreach (Room room in rooms)
            {
                graph.nodes.Add(new RNode { id = room.id, name = room.name });
                foreach (RoomAdjacency a in room.adjacency ?? new List<RoomAdjacency>())
                {
                    if (!rooms.Any(r => r.id == a.id))
                        continue;
                    if (edges.Add((room.id, a.id)))
                        graph.edges.Add(new REdge { from = room.id, to = a.id, weight = a.distance });
                    if (!oriented && edges.Add((a.id, room.id)))
                        graph.edges.Add(new REdge { from = a.id, to = room.id, weight = a.distance });
                }
            }
            return graph;
        }
    }

    public class Floor : StructureElement
    {
        public List<Room> rooms { get; set; }
    }

    public class Room : StructureElement
    {
        public List<ShowCase> showcases { get; set; }
        public List<Artefact> cho { get; set; }
        public List<RoomAdjacency> adjacency { get; set; }
    }

    /// <summary>
    /// A room that a room leads to, and how far it is (metres).
    /// </summary>
    public class RoomAdjacency
    {
        public int id { get; set; }
        public double distance { get; set; }
    }

    public class ShowCase : StructureElement
    {
        public List<Artefact> cho { get; set; }
    }
}
