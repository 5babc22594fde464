/*
 * Tests the CalteZa model classes on their own, with no server or screen. Each test builds its
 * models in memory, often by deserializing JSON strings with Newtonsoft.Json, then asserts on what
 * the model methods return. The tests cover the filter query string, the tour planner's query and
 * reply, the itinerary log's visited marks and how they survive storage, the room graph built from
 * a building, and favourites and preferences matched by id.
 */
using System;
using System.Linq;
using CalteZa.Models;
using Newtonsoft.Json;
using Xunit;

namespace CalteZa.Tests
{
    /// <summary>
    /// The client-side rules the CalteZa app rests on, through the app's model classes and the
    /// JSON the server sends.
    /// </summary>
    public class ModelRulesTests
    {
        [Fact]
        public void Filter_query_string_follows_the_saved_filters()
        {
            var filters = new CalteZaFilters();
            // A new filter set adds no parameters, so its query comes out with nothing in it.
            Assert.Equal("", filters.getUrlString());

            filters.addCategory(new Category { id = 2 });
            filters.addCategory(new Category { id = 5 });
            // Swapping an id that is already present removes it, so only category 5 is left in the
            // expected query.
            filters.swapCategory(new Category { id = 2 });
            filters.addType(new PoiOrEventType { id = 1, type = CaltezaType.POI });
            // The same id 1 under POI and under EVENT is not treated as a duplicate: it goes to
            // two separate keys, poi_types and event_types.
            filters.addType(new PoiOrEventType { id = 1, type = CaltezaType.EVENT });
            // The copy must not share its lists with the original, because clearing filters
            // afterwards still leaves saved's categories and types in its query.
            var saved = new CalteZaFilters(filters);
            saved.setStartDate(new DateTime(2024, 5, 1));
            saved.setEndDate(new DateTime(2024, 8, 1));
            saved.setDistance(5);
            filters.clear();

            // The expected query fixes the parameter order, puts an & before every pair, writes
            // dates as year-month-day and the distance as a bare number.
            Assert.Equal("&categories=5&poi_types=1&event_types=1&date_start=2024-05-01&date_end=2024-08-01&distance=5", saved.getUrlString());
        }

        [Fact]
        public void Tour_planner_is_asked_by_query_and_its_reply_read_back()
        {
            var instance = new TourplanInstance
            {
                departuredate = "2024-05-01", arrivaldate = "2024-05-02", departuretime = "09:00", arrivaltime = "18:30",
                departurepoint = "38.9,16.58", arrivalpoint = "38.91,16.6", maxcost = "200", preference = "museum:10", poi = "4,9"
            };
            // Reserved characters in the values are percent-encoded: a colon becomes %3A and a
            // comma becomes %2C.
            Assert.Equal("departuredate=2024-05-01&arrivaldate=2024-05-02&departuretime=09%3A00&arrivaltime=18%3A30"
                + "&departurepoint=38.9%2C16.58&arrivalpoint=38.91%2C16.6&maxcost=200&preference=museum%3A10&poi=4%2C9", instance.getString());

            // data holds the whole reply as one JSON text, with the instance embedded as an object
            // and each visit's POI name under extraData.
            var tour = new Tourplan { data = "{\"instance\":" + JsonConvert.SerializeObject(instance)
                + ",\"visits\":[{\"enter\":638501400000000000,\"poi\":{\"extraData\":{\"id\":9,\"name\":\"Duomo\"}}}]}" };
            Assert.Equal("Duomo", tour.GetSolution().visits.Single().poi.extraData.name);
            Assert.Equal("4,9", tour.GetInstance().poi);
        }

        [Fact]
        public void Itinerary_log_marks_toggle_and_survive_the_stored_text()
        {
            var log = new ItineraryLog();
            log.updateStep(new StepVisited(9, "POI", 1, 2, 1));
            Assert.True(log.visited(2, 1));
            Assert.False(log.visited(1, 2));
            log.updateStep(new StepVisited(9, "POI", 0, 2, 1));
            Assert.False(log.visited(2, 1));
            log.updateStep(new StepVisited(4, "EVENT", 1, 1, 2));

            // The log is serialized twice, so BagItem.log holds a JSON string literal, and reading
            // it back needs the two matching deserializations on the next line.
            var item = new BagItem { log = JsonConvert.SerializeObject(JsonConvert.SerializeObject(log)) };
            var stored = JsonConvert.DeserializeObject<ItineraryLog>(JsonConvert.DeserializeObject<string>(item.log));
            // The unmarked POI step is kept rather than dropped, so two steps survive, and only
            // the EVENT step's pair 1,2 reads as visited.
            Assert.Equal(2, stored.steps.Count);
            Assert.True(stored.visited(1, 2));
            Assert.False(stored.visited(2, 1));
        }

        [Fact]
        public void Building_graph_links_its_rooms_both_ways_across_floors()
        {
            var poi = JsonConvert.DeserializeObject<Poi>(@"{""id"":7,""name"":""Museo"",""buildings"":[{""id"":1,""name"":""Palazzo"",""floors"":[
                {""id"":10,""rooms"":[{""id"":100,""name"":""Ingresso"",""adjacency"":[{""id"":101,""distance"":5}]},
                                     {""id"":101,""name"":""Scala"",""adjacency"":[{""id"":200,""distance"":8},{""id"":999,""distance"":1}]}]},
                {""id"":11,""rooms"":[{""id"":200,""name"":""Sala A"",""adjacency"":[{""id"":101,""distance"":8}]}]}]}]}");
            Assert.True(poi.hasAdjacency());
            // Buildings whose only floor has no rooms give no adjacency.
            Assert.False(new Poi { buildings = poi.buildings.Select(b => new Building { floors = new() { new Floor() } }).ToList() }.hasAdjacency());

            RGraph graph = poi.buildings[0].createGraph(false, 100, 200);

            Assert.Equal((100, 200), (graph.source, graph.destination));
            Assert.Equal(new[] { "Ingresso", "Scala", "Sala A" }, graph.nodes.Select(n => n.name));
            // Room 100 lists only 101, yet both 100>101 and 101>100 appear. Rooms 101 and 200 each
            // list the other across floors 10 and 11, yet each direction appears only once. The
            // link to 999, which is on no floor, gives no edge.
            Assert.Equal(new[] { "100>101:5", "101>100:5", "101>200:8", "200>101:8" },
                graph.edges.Select(e => e.from + ">" + e.to + ":" + e.weight).OrderBy(s => s));
        }

        [Fact]
        public void Favourites_find_a_freshly_loaded_copy_of_the_same_item()
        {
            var model = new ApplicationModel();
            model.addPoiToSelected(JsonConvert.DeserializeObject<Poi>("{\"id\":3,\"name\":\"Duomo\"}"));

            var reloaded = JsonConvert.DeserializeObject<Poi>("{\"id\":3,\"name\":\"Duomo\",\"star\":4}");
            // Matching goes by id and kind: a reloaded Poi with an extra field still counts as the
            // saved one, but an EventOccurrence with the same id does not.
            Assert.Contains(reloaded, model.PoiOrEventSelected);
            Assert.DoesNotContain(JsonConvert.DeserializeObject<EventOccurrence>("{\"id\":3,\"name\":\"Duomo\"}"), model.PoiOrEventSelected);
            model.addPoiToSelected(reloaded);
            // Adding an equal copy does not add a second entry, and removing the copy removes the
            // original.
            Assert.Single(model.PoiOrEventSelected);

            model.removePoiFromSelected(reloaded);
            Assert.Empty(model.PoiOrEventSelected);
        }

        [Fact]
        public void User_preferences_match_the_profile_lists_by_id()
        {
            var me = JsonConvert.DeserializeObject<Me>(@"{""user_data"":{""id"":1,""name"":""Anna"",""preferences"":{""adults"":2,
                ""favourite_categories"":[{""id"":2,""name"":""Musei""}],""favourite_transport_means"":[{""id"":1,""name"":""Auto""}]}},
                ""categories"":[{""id"":1,""name"":""Chiese""},{""id"":2,""name"":""Musei""}],""transport_means"":[{""id"":1,""name"":""Auto""}]}");
            UserPreferences preferences = me.user_data.preferences;

            // Preferences are matched by id against the profile's lists, and adding a category
            // that is already a favourite does not duplicate it.
            Assert.True(preferences.contains(me.categories[1]));
            Assert.False(preferences.contains(me.categories[0]));
            Assert.True(preferences.contains(me.transport_means[0]));
            preferences.addCategory(me.categories[1]);
            Assert.Single(preferences.favourite_categories);
            preferences.removeCategory(me.categories[1]);
            Assert.Empty(preferences.favourite_categories);
        }
    }
}
