/*
 * Holds a point's latitude, longitude and its address as text.
 */
namespace CalteZa.Models
{
    public class GeoPosition
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string address { get; set; }
    }
}
