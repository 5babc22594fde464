// Stand-in for the device side of Xamarin.Essentials (the served package's netstandard build throws
// on every device call): secure storage kept in a file of the phone's data folder, the phone's last
// known position and its network state, both set by the host (stubs/FormsHost).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object _lock = new object();

        static string FilePath => Stubs.Phone.DataFile("securestorage.json");

        static Dictionary<string, string> Read() =>
            File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();

        /// <summary>
        /// Values are written as plain JSON to securestorage.json, unencrypted, whereas
        /// Xamarin.Essentials encrypts them with the platform keystore or keychain.
        /// </summary>
        static void Write(Dictionary<string, string> values) => File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));

        public static Task<string> GetAsync(string key)
        {
            lock (_lock)
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            lock (_lock)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (_lock)
            {
                var values = Read();
                var removed = values.Remove(key);
                Write(values);
                return removed;
            }
        }

        public static void RemoveAll()
        {
            lock (_lock)
                Write(new Dictionary<string, string>());
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>
        /// Only Internet or None is reported here, following Stubs.Phone.NetworkOn, whereas the
        /// real property can also give Local or ConstrainedInternet.
        /// </summary>
        public static NetworkAccess NetworkAccess => Stubs.Phone.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var position = Stubs.Phone.Position;
            return Task.FromResult(position.HasValue ? new Location(position.Value.Latitude, position.Value.Longitude) : null);
        }
    }
}
