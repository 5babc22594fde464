// The phone stand-in: starts CalteZa as its Android head did: every address the app uses points at
// the CaltezaServer stand-in, the screen size in layout units, the map's and the scanner's
// renderers (how the screen shows them and takes the map commands), then the real App.
using System;
using System.Collections.Generic;
using System.Linq;
using CalteZa;
using CalteZa.Models;
using CalteZa.Utils;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Clustering;
using ZXing.Net.Mobile.Forms;

namespace FormsHost
{
    public static class CaltezaStart
    {
        public const string Server = "http://127.0.0.1:5090";

        public static Application Start(string server)
        {
            server = (server ?? Server).TrimEnd('/');
            StaticParameters.BASE_URL = server;
            StaticParameters.PLAN_URL = server + "/plan?";
            StaticParameters.ITACA_BASE_URL = server;
            StaticParameters.RECOMMENDERSYSTEM = server + "/api/rs/get/";
            StaticParameters.NOMINATIM_URL = server + "/nominatim";
            StaticParameters.FIREBASE_URL = server + "/";
            App.ScreenWidth = (int)Device.Info.ScaledScreenSize.Width;
            App.ScreenHeight = (int)Device.Info.ScaledScreenSize.Height;
            Screen.Describe = view => view is Map map ? Describe(map) : view is ZXingScannerView scanner ? Describe(scanner) : null;
            Screen.MapTap = (view, latitude, longitude) => Input(view, map => map.TapMap(new Position(latitude, longitude)));
            Screen.MapPan = (view, latitude, longitude, km) =>
                Input(view, map => map.PanTo(MapSpan.FromCenterAndRadius(new Position(latitude, longitude), Distance.FromKilometers(km))));
            return Platform.Start(() => new App());
        }

        static bool Input(View view, Action<Map> input)
        {
            if (!(view is Map map)) return false;
            input(map);
            return true;
        }

        /// <summary>The map as shown (drawn the first time): its region, the clusters and pins on it (a tap on
        /// one as on the phone), the pins outside it and the selected pin. The app's pins carry no label: the
        /// screen names them by what they stand for.</summary>
        static IEnumerable<(string, Action)> Describe(Map map)
        {
            map.Draw();
            var region = map.Region?.Span;
            string Name(Pin pin) => string.IsNullOrEmpty(pin.Label) ? (pin.BindingContext as PoiOrEvent)?.name : pin.Label;
            string At(Position position) => FormattableString.Invariant($"{position.Latitude:0.####},{position.Longitude:0.####}");
            var lines = new List<(string, Action)>
            {
                (region == null ? "map (no region) (map N LAT LON, pan N LAT LON KM)"
                    : FormattableString.Invariant($"map: centre {At(region.Center)}, span {region.LatitudeDegrees:0.###}° x {region.LongitudeDegrees:0.###}° (map N LAT LON, pan N LAT LON KM)"), null)
            };
            if (map is ClusteredMap clustered)
                lines.AddRange(clustered.Clusters.Select(c => ("cluster of " + c.Pins.Count + " pins at " + At(c.Position), (Action)(() => clustered.TapCluster(c)))));
            var pins = map is ClusteredMap shown ? shown.SinglePins : map.Pins.Where(p => p.IsVisible);
            foreach (var pin in pins.ToList())
                if (region != null && region.Contains(pin.Position))
                    lines.Add(("pin " + Name(pin) + " at " + At(pin.Position), () => map.TapPin(pin)));
                else
                    lines.Add(("(off screen) pin " + Name(pin) + " at " + At(pin.Position), null));
            if (map.SelectedPin != null) lines.Add(("selected: " + Name(map.SelectedPin), null));
            return lines;
        }

        static IEnumerable<(string, Action)> Describe(ZXingScannerView scanner)
        {
            yield return (scanner.IsScanning ? "scanner (scan TEXT)" : "scanner (off)", null);
        }
    }
}
