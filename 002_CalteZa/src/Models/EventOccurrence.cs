using System;
using Newtonsoft.Json;

namespace CalteZa.Models
{
    /// <summary>
    /// One date of an event: the event it belongs to (whose type gives the icon), the place where
    /// it is held, and its start and end.
    /// </summary>
    public class EventOccurrence : Event
    {
        public Event @event { get; set; }
        public Poi poi { get; set; }
        public DateTime date_start { get; set; }
        public DateTime date_end { get; set; }

        [JsonIgnore]
        public string Start => "Dal: " + date_start.ToString("dd/MM/yyyy HH:mm");

        [JsonIgnore]
        public string End => "Al: " + date_end.ToString("dd/MM/yyyy HH:mm");

        [JsonIgnore]
        public override string iconType => base.iconType ?? @event?.iconType;
    }
}
