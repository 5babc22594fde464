/*
 * Fetches the indoor route graph for the given request and sets noLast on each shortest-path node
 * except the final one, so a view can tell the last node apart.
 */
using CalteZa.Models;
using CalteZa.Utils;

namespace CalteZa.ViewModel
{
    public class ItineraryIndoorViewModel:BaseViewModel
    {

        private Models.Graph _graph;
        public Models.Graph graph
        {
            get { return _graph; }
            set
            {
                _graph = value;
                OnPropertyChanged("graph");
            }
        }

        public ItineraryIndoorViewModel(RGraph rGraph)
        {
            loadItineraryIndoor(rGraph);
        }

        /// <summary>
        /// async void lets the constructor start loading without awaiting; graph is published
        /// before the flags are set, and an empty shortestPath makes this index -1, which throws.
        /// </summary>
        private async void loadItineraryIndoor(RGraph rGraph)
        {
            graph = await CaltezaAPI.GetGraph(rGraph);
            foreach (var node in graph.shortestPath)
            {
                node.noLast = true;
            }

            graph.shortestPath[graph.shortestPath.Count - 1].noLast = false;
        }

    }

}
