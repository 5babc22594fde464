// Stand-in for Xamarin.Forms.GoogleMaps: a map view that keeps its region and pins; there are no
// tiles here, so its input (a tap on the map or a pin, a move by hand) comes from the host
// (stubs/FormsHost) through TapMap, TapPin and PanTo, and the host reads Region and Pins. As on a
// phone, the map has no visible region until it is drawn: the host calls Draw when it first shows it.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);

        public override bool Equals(object obj) => obj is Position p && p.Latitude == Latitude && p.Longitude == Longitude;

        public override int GetHashCode() => Latitude.GetHashCode() ^ (Longitude.GetHashCode() * 397);

        public override string ToString() => FormattableString.Invariant($"{Latitude:0.######},{Longitude:0.######}");
    }

    public struct Distance
    {
        const double MetersPerDegree = 111320;

        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);

        internal double Degrees => Meters / MetersPerDegree;
    }

    public sealed class Bounds
    {
        public Bounds(Position southWest, Position northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;
        }

        public Position SouthWest { get; }

        public Position NorthEast { get; }
    }

    public sealed class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>A square of twice the radius around the centre; a degree of longitude shrinks
        /// with the cosine of the latitude.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeDegrees = 2 * radius.Degrees;
            double longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }

        public static MapSpan FromBounds(Bounds bounds)
        {
            var center = new Position((bounds.SouthWest.Latitude + bounds.NorthEast.Latitude) / 2,
                                      (bounds.SouthWest.Longitude + bounds.NorthEast.Longitude) / 2);
            return new MapSpan(center, Math.Abs(bounds.NorthEast.Latitude - bounds.SouthWest.Latitude),
                               Math.Abs(bounds.NorthEast.Longitude - bounds.SouthWest.Longitude));
        }

        /// <summary>Whether the span holds the position (the host shows the pins on the screen by it).</summary>
        public bool Contains(Position p) =>
            Math.Abs(p.Latitude - Center.Latitude) <= LatitudeDegrees / 2 && Math.Abs(p.Longitude - Center.Longitude) <= LongitudeDegrees / 2;
    }

    /// <summary>The visible region: near = the bottom edge, far = the top edge of the screen.</summary>
    public sealed class MapRegion
    {
        public MapRegion(MapSpan span)
        {
            Span = span;
            double halfLat = span.LatitudeDegrees / 2, halfLon = span.LongitudeDegrees / 2;
            NearLeft = new Position(span.Center.Latitude - halfLat, span.Center.Longitude - halfLon);
            FarRight = new Position(span.Center.Latitude + halfLat, span.Center.Longitude + halfLon);
        }

        public MapSpan Span { get; }

        public Position NearLeft { get; }

        public Position FarRight { get; }
    }

    public enum MapType { Street }

    /// <summary>How a pin is drawn: a default marker of a colour, or a view.</summary>
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(Color color, View view)
        {
            Color = color;
            View = view;
        }

        public Color Color { get; }

        public View View { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color) => new BitmapDescriptor(color, null);

        public static BitmapDescriptor FromView(View view) => new BitmapDescriptor(Color.Default, view);
    }

    public class Pin : BindableObject
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(Pin), true);

        public Position Position { get; set; }

        public string Label { get; set; }

        public BitmapDescriptor Icon { get; set; }

        public bool IsDraggable { get; set; }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point) => Point = point;

        public Position Point { get; }
    }

    public class SelectedPinChangedEventArgs : EventArgs
    {
        public SelectedPinChangedEventArgs(Pin selectedPin) => SelectedPin = selectedPin;

        public Pin SelectedPin { get; }
    }

    public class CameraMoveStartedEventArgs : EventArgs
    {
        public CameraMoveStartedEventArgs(bool isGesture) => IsGesture = isGesture;

        public bool IsGesture { get; }
    }

    public class CameraIdledEventArgs : EventArgs
    {
        public CameraIdledEventArgs(MapRegion region) => Region = region;

        public MapRegion Region { get; }
    }

    public class Map : View
    {
        MapSpan _pending;
        bool _drawn;

        public MapType MapType { get; set; }

        public bool MyLocationEnabled { get; set; }

        public Map()
        {
            Pins.CollectionChanged += (s, e) =>
            {
                if (SelectedPin != null && !Pins.Contains(SelectedPin))
                    SelectedPin = null;
                OnPinsChanged();
            };
        }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>Null until the map is drawn.</summary>
        public MapRegion Region { get; private set; }

        public Pin SelectedPin { get; private set; }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public event EventHandler<SelectedPinChangedEventArgs> SelectedPinChanged;

        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;

        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        /// <summary>Before the map is drawn, the region is only kept for then.</summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            if (_drawn)
                Move(mapSpan, false);
            else
                _pending = mapSpan;
        }

        /// <summary>The host shows the map for the first time: the camera goes, as moved by code, to
        /// the region asked for before.</summary>
        public void Draw()
        {
            if (_drawn)
                return;
            _drawn = true;
            if (_pending != null)
                Move(_pending, false);
        }

        /// <summary>The host's tap on the map at a point: it unselects the selected pin.</summary>
        public void TapMap(Position point)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(point));
            if (SelectedPin != null)
                Select(null);
        }

        /// <summary>The host's tap on a visible pin of this map.</summary>
        public void TapPin(Pin pin)
        {
            if (!Pins.Contains(pin) || !pin.IsVisible)
                throw new ArgumentException("The pin is not on the map.", nameof(pin));
            Select(pin);
        }

        /// <summary>The host's move of the map by hand.</summary>
        public void PanTo(MapSpan mapSpan) => Move(mapSpan, true);

        protected virtual void OnRegionChanged() { }

        protected virtual void OnPinsChanged() { }

        void Select(Pin pin)
        {
            SelectedPin = pin;
            SelectedPinChanged?.Invoke(this, new SelectedPinChangedEventArgs(pin));
        }

        void Move(MapSpan mapSpan, bool isGesture)
        {
            CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(isGesture));
            Region = new MapRegion(mapSpan);
            OnRegionChanged();
            CameraIdled?.Invoke(this, new CameraIdledEventArgs(Region));
        }
    }
}
