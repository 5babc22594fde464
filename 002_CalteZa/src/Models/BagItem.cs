using Newtonsoft.Json;

namespace CalteZa.Models
{
    /// <summary>
    /// An itinerary or a tour plan kept in the user's bag, with whether it is being followed and
    /// the log of its visited stops (log is the stored text, Log its parsed form).
    /// </summary>
    public class BagItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public Itinerary itinerary { get; set; }
        public Tourplan tour_plan { get; set; }
        public int activation_status { get; set; }
        public string log { get; set; }

        [JsonIgnore]
        public ItineraryLog Log { get; set; }

        [JsonIgnore]
        public string startString => itinerary != null ? itinerary.check_in : tour_plan != null ? tour_plan.start.ToString("dd/MM/yyyy HH:mm") : "";

        [JsonIgnore]
        public string endString => itinerary != null ? itinerary.check_out : tour_plan != null ? tour_plan.end.ToString("dd/MM/yyyy HH:mm") : "";
    }
}
