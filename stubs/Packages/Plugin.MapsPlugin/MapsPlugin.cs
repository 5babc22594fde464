// Stand-in for the MapsPlugin: opening the phone's maps app at a pin, shown on the phone.
using System.Globalization;
using System.Threading.Tasks;

namespace Plugin.MapsPlugin
{
    public static class CrossMapsPlugin
    {
        public static MapsPluginImplementation Current { get; } = new MapsPluginImplementation();
    }

    public class MapsPluginImplementation
    {
        public Task<bool> PinTo(string pinName, double latitude, double longitude, int zoomLevel)
        {
            Stubs.Phone.Show(string.Format(CultureInfo.InvariantCulture, "mappe: {0} a {1},{2} (zoom {3})", pinName, latitude, longitude, zoomLevel));
            return Task.FromResult(true);
        }
    }
}
