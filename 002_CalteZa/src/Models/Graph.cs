using System.Collections.Generic;

namespace CalteZa.Models
{
    /// <summary>
    /// The request to the shortest-path service: the rooms, the walkable links between them and
    /// the start and goal rooms.
    /// </summary>
    public class RGraph
    {
        public int source { get; set; }
        public int destination { get; set; }
        public List<RNode> nodes { get; set; } = new List<RNode>();
        public List<REdge> edges { get; set; } = new List<REdge>();
    }

    public class RNode
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class REdge
    {
        public int from { get; set; }
        public int to { get; set; }
        public double weight { get; set; }
    }

    /// <summary>
    /// The service's answer: the rooms to walk through, from start to goal.
    /// </summary>
    public class Graph
    {
        public List<GraphNode> shortestPath { get; set; }
    }

    /// <summary>
    /// A room on the path; noLast is false only for the goal.
    /// </summary>
    public class GraphNode : BaseModel
    {
        private bool _noLast;

        public int id { get; set; }
        public string name { get; set; }

        public bool noLast
        {
            get => _noLast;
            set
            {
                _noLast = value;
                OnPropertyChanged("noLast");
            }
        }
    }
}
