namespace CalteZa.Models
{
    /// <summary>
    /// An event as itineraries store it; each of its dates is an EventOccurrence.
    /// </summary>
    public class Event : PoiOrEvent
    {
    }
}
