// Stand-in for Xamarin.Forms.GoogleMaps.Clustering: a map that groups pins lying near each other
// on the screen into clusters of at least MinimumClusterSize pins. The host reads Clusters and
// taps one with TapCluster.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.GoogleMaps.Clustering
{
    public class ClusterOptions
    {
        public int MinimumClusterSize { get; private set; } = 4;

        public void SetMinimumClusterSize(int size) => MinimumClusterSize = size;
    }

    /// <summary>Pins drawn as one marker at their mean position.</summary>
    public sealed class PinCluster
    {
        internal PinCluster(List<Pin> pins)
        {
            Pins = pins;
            Position = new Position(pins.Average(p => p.Position.Latitude), pins.Average(p => p.Position.Longitude));
        }

        public Position Position { get; }

        public List<Pin> Pins { get; }
    }

    public class ClusterClickedEventArgs : EventArgs
    {
        public ClusterClickedEventArgs(PinCluster cluster)
        {
            Pins = cluster.Pins;
            Position = cluster.Position;
        }

        public IEnumerable<Pin> Pins { get; }

        public Position Position { get; }
    }

    public class ClusteredMap : Map
    {
        /// <summary>The visible region is cut into Cells x Cells squares; the visible pins of one
        /// square form a cluster when there are enough of them.</summary>
        const int Cells = 4;

        bool _clustered;

        public ClusterOptions ClusterOptions { get; } = new ClusterOptions();

        public IReadOnlyList<PinCluster> Clusters { get; private set; } = new List<PinCluster>();

        public event EventHandler<ClusterClickedEventArgs> ClusterClicked;

        public void Cluster()
        {
            _clustered = true;
            var clusters = new List<PinCluster>();
            if (Region != null)
            {
                var span = Region.Span;
                double south = Region.NearLeft.Latitude, west = Region.NearLeft.Longitude;
                clusters = Pins.Where(p => p.IsVisible && span.Contains(p.Position))
                    .GroupBy(p => (Cell(p.Position.Latitude - south, span.LatitudeDegrees), Cell(p.Position.Longitude - west, span.LongitudeDegrees)))
                    .Where(g => g.Count() >= ClusterOptions.MinimumClusterSize)
                    .Select(g => new PinCluster(g.ToList()))
                    .ToList();
            }
            Clusters = clusters;
        }

        /// <summary>The pins shown one by one: visible and in no cluster.</summary>
        public IEnumerable<Pin> SinglePins => Pins.Where(p => p.IsVisible && !Clusters.Any(c => c.Pins.Contains(p)));

        /// <summary>The host's tap on one of the clusters.</summary>
        public void TapCluster(PinCluster cluster)
        {
            if (!Clusters.Contains(cluster))
                throw new ArgumentException("The cluster is not on the map.", nameof(cluster));
            ClusterClicked?.Invoke(this, new ClusterClickedEventArgs(cluster));
        }

        protected override void OnRegionChanged()
        {
            if (_clustered)
                Cluster();
        }

        protected override void OnPinsChanged()
        {
            if (_clustered)
                Cluster();
        }

        static int Cell(double offset, double size) => Math.Min(Cells - 1, (int)(offset / size * Cells));
    }
}
