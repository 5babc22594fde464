using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalteZa.Models
{
    /// <summary>
    /// A tour plan: data is the planner's reply as it came, which holds the visits and the
    /// request they answer ("instance").
    /// </summary>
    public class Tourplan
    {
        public int id { get; set; }
        public string name { get; set; }
        public long date_start { get; set; }
        public long date_end { get; set; }
        public string data { get; set; }

        /// <summary>
        /// date_start and date_end are seconds since 1970, as the app saves them.
        /// </summary>
        [JsonIgnore]
        public DateTime start => new DateTime(1970, 1, 1).AddSeconds(date_start);

        [JsonIgnore]
        public DateTime end => new DateTime(1970, 1, 1).AddSeconds(date_end);

        public TourplanSolution GetSolution()
        {
            return JsonConvert.DeserializeObject<TourplanSolution>(data);
        }

        public TourplanInstance GetInstance()
        {
            return JObject.Parse(data)["instance"]?.ToObject<TourplanInstance>();
        }
    }

    /// <summary>
    /// What the planner is asked: dates ("yyyy-MM-dd"), times ("HH:mm"), start and end points
    /// ("lat,lon"), the most it may cost, the preferences and the places' ids ("id,id").
    /// </summary>
    public class TourplanInstance
    {
        public string departuredate { get; set; }
        public string arrivaldate { get; set; }
        public string departuretime { get; set; }
        public string arrivaltime { get; set; }
        public string departurepoint { get; set; }
        public string arrivalpoint { get; set; }
        public string maxcost { get; set; }
        public string preference { get; set; }
        public string poi { get; set; }

        /// <summary>
        /// The query string of the request, with each value escaped.
        /// </summary>
        public string getString()
        {
            var fields = new[]
            {
                ("departuredate", departuredate), ("arrivaldate", arrivaldate), ("departuretime", departuretime),
                ("arrivaltime", arrivaltime), ("departurepoint", departurepoint), ("arrivalpoint", arrivalpoint),
                ("maxcost", maxcost), ("preference", preference), ("poi", poi)
            };
            var query = new List<string>();
            foreach (var (key, value) in fields)
                query.Add(key + "=" + Uri.EscapeDataString(value ?? ""));
            return string.Join("&", query);
        }
    }

    /// <summary>
    /// The planner's visits, in any order; enter and exit are times in ticks.
    /// </summary>
    public class TourplanSolution
    {
        public List<Visit> visits { get; set; }
    }

    /// <summary>
    /// The place a visit goes to.
    /// </summary>
    public class TourPoi
    {
        public Poi extraData { get; set; }
    }
}
