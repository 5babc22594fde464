/*
 * Computes great-circle distances with the haversine formula and uses them to center and zoom a
 * clustered map so a set of pins fits in view. setMapDistance finds the pins' bounding box,
 * centers the map on its midpoint and derives the radius from the box diagonal.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Clustering;

namespace CalteZa.Utils
{
    public class MapCenterAndRadiusCalculator
    {
        // const values
        public const double earthRadiusInMiles = 3956;
        /// <summary>
        /// Earth radii used by calcDistance; the unit of the result follows the radius chosen.
        /// </summary>
        public const double earthRadiusInKilometers = 6367;

        // enum values
        public enum GeoCodeCalcMeasurement : int
        {
            MILES = 0,
            KILOMETERS = 1
        }

        // function to convert value to radian unit
        public static double toRadian(double val) 
        {
            return val * (Math.PI / 180);
        }
        // function to caluclate difference radian
        public static double diffRadian(double val1, double val2)
        {
            // Returns val2 minus val1 in radians, so the sign depends on argument order; the
            // haversine step squares the sine, so the distance does not.
            return MapCenterAndRadiusCalculator.toRadian(val2) - MapCenterAndRadiusCalculator.toRadian(val1);
        }
        // function to calculate distance by geographic coordinates
        public static double calcDistance(double lat1, double lng1, double lat2, double lng2)
        {
            // Without a unit the distance is in miles.
            return MapCenterAndRadiusCalculator.calcDistance(lat1, lng1, lat2, lng2, GeoCodeCalcMeasurement.MILES);
        }
        // overload function to calculate distance by given parameter
        public static double calcDistance(double lat1, double lng1, double lat2, double lng2, GeoCodeCalcMeasurement m)
        {
            double radius = MapCenterAndRadiusCalculator.earthRadiusInMiles;
            if (m == GeoCodeCalcMeasurement.KILOMETERS)
            {
                radius = MapCenterAndRadiusCalculator.earthRadiusInKilometers;
            }
            // Math.Min keeps the asin argument at most 1, since rounding can push it slightly
            // above for near-antipodal points. Example: (0,0) to (0,1) in kilometers gives
            // sin(0.008727) squared = 0.0000762, root 0.008727, times 2 times 6367, about 111.1
            // km.
            return radius * 2 * Math.Asin(Math.Min(1,
            Math.Sqrt((Math.Pow(Math.Sin((diffRadian(lat1, lat2)) / 2.0), 2.0) + Math.Cos(toRadian(lat1)) * Math.Cos(toRadian(lat2)) * Math.Pow(Math.Sin((diffRadian(lng1, lng2)) / 2.0), 2.0)))));
        }

        public static void setMapDistance(List<Pin> pins,ClusteredMap map)
        {
            // Default weight 0.7 makes the radius 70 percent of the diagonal.
            MapCenterAndRadiusCalculator.setMapDistance(pins,map, 0.7f);
        }
        public static void setMapDistance(List<Pin> pins, ClusteredMap map, float weight)
        {
            // An empty list leaves the map where it is; a single pin gives a zero radius.
            if (pins.Count<=0)
                return;
            double min_lat = pins[0].Position.Latitude;
            double max_lat = pins[0].Position.Latitude;
            double min_lng = pins[0].Position.Longitude;
            double max_lng = pins[0].Position.Longitude;
            foreach (Pin pin in pins)
            {
                min_lat = pin.Position.Latitude < min_lat ? pin.Position.Latitude : min_lat;
                max_lat = pin.Position.Latitude > max_lat ? pin.Position.Latitude : max_lat;

                min_lng = pin.Position.Longitude < min_lng ? pin.Position.Longitude : min_lng;
                max_lng = pin.Position.Longitude > max_lng ? pin.Position.Longitude : max_lng;
            }

            var c_lat = ((min_lat + max_lat) / 2);
            var c_lon = ((min_lng + max_lng) / 2);
            // dst is the full diagonal of the box; scaled by weight it becomes the radius around
            // the center. For pins at (0,0) and (0,1) the diagonal is about 111.1 km and the
            // default radius about 77.8 km.
            var dst = MapCenterAndRadiusCalculator.calcDistance(min_lat, min_lng, max_lat, max_lng, GeoCodeCalcMeasurement.KILOMETERS);
            // The move is not animated.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(c_lat, c_lon), Distance.FromKilometers(dst*weight)), false);

        }
    }
}
