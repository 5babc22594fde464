using System.Collections.Generic;

namespace CalteZa.Models
{
    /// <summary>
    /// An itinerary made by hand: its days and their steps. check_in and check_out ("yyyy-M-d")
    /// are also read as checkin and checkout.
    /// </summary>
    public class Itinerary
    {
        public int id { get; set; }
        public string alias { get; set; }
        public string check_in { get; set; }
        public string check_out { get; set; }
        public int accessibility { get; set; }
        public int visibility { get; set; }
        public int days { get; set; }
        public List<Step> steps { get; set; }

        public string checkin { get => check_in; set => check_in = value; }
        public string checkout { get => check_out; set => check_out = value; }
    }

    /// <summary>
    /// A stop of an itinerary: the sequence-th of its day (both from 1). day_number is also read
    /// as dayNumber.
    /// </summary>
    public class Step
    {
        public int id { get; set; }
        public string type { get; set; }
        public int day_number { get; set; }
        public int sequence { get; set; }
        public Poi poi { get; set; }
        public Event @event { get; set; }

        public int dayNumber { get => day_number; set => day_number = value; }
    }
}
