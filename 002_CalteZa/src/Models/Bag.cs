/*
 * Pairs the user's bag items with the itineraries they created; CaltezaAPI.GetBag fills it through
 * the two-argument constructor.
 */
using System.Collections.Generic;

namespace CalteZa.Models
{
    public class Bag
    {
        public List<BagItem> items { get; set; }
        public List<Itinerary> createdItineraries { get; set; }

        public Bag()
        {
        }

        public Bag(List<BagItem> items, List<Itinerary> itineraries)
        {
            this.items = items;
            createdItineraries = itineraries;
        }
    }
}
