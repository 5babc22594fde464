using System;
using System.Linq;
using System.Threading.Tasks;
using CalteZa.Models;
using CalteZa.Utils;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms.GoogleMaps;
using Xunit;

namespace CalteZa.Tests
{
    /// <summary>
    /// The server's rules the CalteZa jobs rest on, through the app's own CaltezaAPI against the
    /// server stand-in started in-process on a free loopback port.
    /// </summary>
    public class ServerApiTests : IClassFixture<ServerApiTests.Server>
    {
        /// <summary>One server for the class; every address of StaticParameters points at it.</summary>
        public sealed class Server : IAsyncLifetime
        {
            private WebApplication _app;

            public async Task InitializeAsync()
            {
                _app = CaltezaServer.Server.Create("http://127.0.0.1:0");
                await _app.StartAsync();
                FormsHost.CaltezaStart.PointAt(_app.Urls.First());
            }

            public async Task DisposeAsync() => await _app.DisposeAsync();
        }

        private static async Task<string> Login() => (await CaltezaAPI.Login("mario.rossi@example.it", "calteza2027")).token;

        [Fact]
        public async Task Map_box_query_keeps_what_lies_inside_and_matches_the_filters()
        {
            var bounds = new MapBounds(new MapRegion(new MapSpan(new Position(38.9066, 16.5957), 0.01, 0.01)));
            var filters = new CalteZaFilters();
            filters.addCategory(new Category { id = 1 });
            filters.addCategory(new Category { id = 4 });
            filters.addType(new PoiOrEventType { id = 2, type = CaltezaType.POI });
            filters.addType(new PoiOrEventType { id = 11, type = CaltezaType.EVENT });
            filters.addType(new PoiOrEventType { id = 12, type = CaltezaType.EVENT });
            filters.setStartDate(new DateTime(2027, 3, 1));
            filters.setEndDate(new DateTime(2027, 6, 30));

            PoiEvent all = await CaltezaAPI.GetPoiEvent(bounds, "");
            PoiEvent some = await CaltezaAPI.GetPoiEvent(bounds, filters.getUrlString());

            Assert.Equal(new[] { 1, 2, 3, 5, 6, 12, 14 }, all.pois.Select(p => p.id).OrderBy(i => i));
            Assert.Equal(new[] { 101, 103, 105, 106, 108 }, all.events.Select(e => e.id).OrderBy(i => i));
            Assert.Equal(new[] { 5, 12 }, some.pois.Select(p => p.id).OrderBy(i => i));
            Assert.Equal(new[] { 101 }, some.events.Select(e => e.id));
        }

        [Fact]
        public async Task Login_token_opens_the_logged_profile_calls()
        {
            Assert.Null((await CaltezaAPI.Login("mario.rossi@example.it", "sbagliata")).token);
            var auth = await CaltezaAPI.Login("mario.rossi@example.it", "calteza2027");
            Assert.Equal("Mario", auth.user.name);
            Assert.Null(await CaltezaAPI.GetMe("not-a-token"));

            Me me = await CaltezaAPI.GetMe(auth.token);
            Assert.Equal((1, "Rossi"), (me.user_data.id, me.user_data.surname));
            me.user_data.preferences.upAdults();
            me.user_data.preferences.removeCategory(me.categories.Single(c => c.id == 1));
            me.user_data.preferences.addCategory(me.categories.Single(c => c.id == 2));
            await CaltezaAPI.UpdateMe(auth.token, me.user_data);

            var saved = (await CaltezaAPI.GetMe(auth.token)).user_data.preferences;
            Assert.Equal(3, saved.adults);
            Assert.Equal(new[] { 2, 6 }, saved.favourite_categories.Select(c => c.id).OrderBy(i => i));
        }

        [Fact]
        public async Task Reviews_page_by_five_and_a_users_review_is_written_then_changed()
        {
            Reviews first = await CaltezaAPI.GetReviews(2, CaltezaType.POI);
            Reviews second = await CaltezaAPI.GetPageReviews(first.next_page_url);
            Assert.Equal(5, first.data.Count);
            Assert.Null(first.prev_page_url);
            Assert.Single(second.data);
            Assert.Null(second.next_page_url);
            Assert.Equal(first.data.Select(r => r.id), (await CaltezaAPI.GetPageReviews(second.prev_page_url)).data.Select(r => r.id));

            var token = await Login();
            Assert.Null(await CaltezaAPI.GetMyReview(2, CaltezaType.POI, token));
            await CaltezaAPI.SendNewReview(2, "poi", 4, "Bella visita", token);
            Review mine = await CaltezaAPI.GetMyReview(2, CaltezaType.POI, token);
            Assert.Equal((4, "Bella visita", "Mario R."), (mine.feedback, mine.content, mine.user.fullName));

            await CaltezaAPI.UpdateReview(mine.id, 2, "Ci ritornerei comunque", token);
            mine = await CaltezaAPI.GetMyReview(2, CaltezaType.POI, token);
            Assert.Equal((2, "Ci ritornerei comunque"), (mine.feedback, mine.content));
            Assert.Equal(2, (await CaltezaAPI.GetPageReviews(first.next_page_url)).data.Count);
        }

        [Fact]
        public async Task Planner_fits_visits_into_the_days_and_the_saved_plan_reads_back_from_the_bag()
        {
            var instance = new TourplanInstance
            {
                departuredate = "2027-07-01", arrivaldate = "2027-07-02", departuretime = "16:00", arrivaltime = "18:00",
                departurepoint = "38.9077,16.5937", arrivalpoint = "38.9077,16.5937", maxcost = "200", preference = "museum:10", poi = "9,2,1"
            };

            Tourplan plan = await CaltezaAPI.CreateTourplan(instance);
            var visits = plan.GetSolution().visits;

            Assert.Equal(new[] { 1, 2, 9 }, visits.Select(v => v.poi.extraData.id));
            Assert.Equal(new DateTime(2027, 7, 1, 16, 0, 0), new DateTime(visits[0].enter));
            Assert.Equal(new[] { 1, 1, 2 }, visits.Select(v => new DateTime(v.enter).Day));
            Assert.All(visits.Zip(visits.Skip(1)), p => Assert.True(p.Second.enter >= p.First.exit));
            Assert.True(new DateTime(visits[2].enter).TimeOfDay >= TimeSpan.FromHours(9));

            var token = await Login();
            long start = (long)(new DateTime(2027, 7, 1, 16, 0, 0) - new DateTime(1970, 1, 1)).TotalSeconds;
            await CaltezaAPI.SaveTourplan("Catanzaro in due giorni", start, start + 26 * 3600, plan.data, token);
            Bag bag = await CaltezaAPI.GetBag(token);
            Tourplan saved = await CaltezaAPI.GetTourplan(bag.items.Single(i => i.name == "Catanzaro in due giorni").tour_plan.id, token);

            Assert.Equal(start, saved.date_start);
            Assert.Equal(visits.Select(v => v.enter), saved.GetSolution().visits.Select(v => v.enter));
            Assert.Equal("9,2,1", saved.GetInstance().poi);
        }

        [Fact]
        public async Task Indoor_route_is_the_shortest_walk_by_distance_through_the_buildings_rooms()
        {
            Poi poi = await CaltezaAPI.GetPoiDetail(2);
            Assert.True(poi.hasAdjacency());

            Graph route = await CaltezaAPI.GetGraph(poi.buildings[0].createGraph(false, 1, 7));

            Assert.Equal(new[] { 1, 3, 4, 5, 6, 7 }, route.shortestPath.Select(n => n.id));
            Assert.Equal("Sala arte contemporanea", route.shortestPath.Last().name);
        }
    }
}
