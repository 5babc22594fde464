/*
 * Service roots read by CaltezaAPI: the main backend, tour planner, shortest-path service,
 * recommender and Nominatim geocoding. The fields are static but not readonly, so they can be
 * reassigned at runtime.
 */
namespace CalteZa.Utils
{
    public class StaticParameters
    {
        public static string BASE_URL = "http://203.0.113.10:9000";
        public static string PLAN_URL = "http://203.0.113.11:5003/plan?";

        public static string ITACA_BASE_URL = "http://203.0.113.11:8080";

        public static string RECOMMENDERSYSTEM = "http://203.0.113.12:15001/api/rs/get/";

        public static string NOMINATIM_URL = "https://nominatim.openstreetmap.org";

        public static string FIREBASE_URL = "https://YOUR_FIREBASE_PROJECT.firebaseio.com/";
    }
}
