/*
 * Holds the south-west and north-east corners of a map area, taken either from a visible region or
 * computed from a span's center and size.
 */
using Xamarin.Forms.GoogleMaps;

namespace CalteZa.Utils
{
    // class to represent map bounds
    public class MapBounds
    {
        public Position sw;
        public Position ne;

        /// <summary>
        /// Each corner lies half the span away from the center. A longitude past 180 or -180 is
        /// wrapped: a center at 170 with a 30 degree width gives neLon 185, which becomes -175, and
        /// a swLon of -190 becomes 170.
        /// </summary>
        public MapBounds(MapSpan mapSpan)
        {
            double halfHeight = mapSpan.LatitudeDegrees / 2;
            double halfWidth = mapSpan.LongitudeDegrees / 2;
            double swLat = mapSpan.Center.Latitude - halfHeight;
            double swLon = mapSpan.Center.Longitude - halfWidth;
            double neLat = mapSpan.Center.Latitude + halfHeight;
            double neLon = mapSpan.Center.Longitude + halfWidth;
            //FIX BUG LON OUT OF BOUNDS (180)
            if (swLon < -180)
            {
                swLon = 180 + (180 + swLon);
            }
            if (neLon > 180)
            {
                neLon = neLon - 180 - 180;
            }
            this.sw = new Position(swLat, swLon);
            this.ne = new Position(neLat, neLon);
        }

        public MapBounds(MapRegion mapRegion)
        {
            // NearLeft and FarRight serve as the south-west and north-east corners.
            this.sw = mapRegion.NearLeft;
            this.ne = mapRegion.FarRight;
        }
    }
}
