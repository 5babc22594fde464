/*
 * Static gateway for the app's network calls. Each method builds a URL from a StaticParameters
 * root plus query or path values, creates a ClientHttp<T> for the expected response type, and
 * awaits one of its get, post, put or delete helpers. Endpoints under /api/v1/logged take the
 * token that ApplicationModel obtains from Login. Write calls wrap their fields in
 * form-url-encoded or multipart content, and some serialize a nested object to JSON inside a
 * single field. Besides the main backend, calls go to the tour planner, a shortest-path service,
 * the recommender and Nominatim.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media.Abstractions;
using CalteZa.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalteZa.Utils
{
    /// <summary>
    /// Keeps no state between calls and creates a fresh ClientHttp per request; GetTypes is the
    /// exception and reuses one client for its two calls.
    /// </summary>
    class CaltezaAPI
    {
        /// <summary>
        /// Sends the two corner points as nelat/nelong and swlat/swlong. Each is formatted with the
        /// invariant culture, so a coordinate like 45.5 is sent with a dot even on devices whose
        /// locale writes 45,5.
        /// </summary>
        public static async System.Threading.Tasks.Task<PoiEvent> GetPoiEvent(double nelat, double nelong, double swlat, double swlong)
        {
            ClientHttp<PoiEvent> client = new ClientHttp<PoiEvent>();
            return await client.getResult(StaticParameters.BASE_URL + "/api/v1/placesevents?nelat=" + nelat.ToString(CultureInfo.InvariantCulture) + "&nelong=" + nelong.ToString(CultureInfo.InvariantCulture) + "&swlat=" + swlat.ToString(CultureInfo.InvariantCulture) + "&swlong=" + swlong.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// filter is appended verbatim after swlong, so it must carry its own leading &amp; or it
        /// merges into that value. A null reply becomes a PoiEvent with empty events and pois
        /// lists, so callers get empty lists instead of null.
        /// </summary>
        public static async System.Threading.Tasks.Task<PoiEvent> GetPoiEvent(double nelat, double nelong, double swlat, double swlong, string filter)
        {
            ClientHttp<PoiEvent> client = new ClientHttp<PoiEvent>();
            PoiEvent poievent = await client.getResult(StaticParameters.BASE_URL + "/api/v1/placesevents?nelat=" + nelat.ToString(CultureInfo.InvariantCulture) + "&nelong=" + nelong.ToString(CultureInfo.InvariantCulture) + "&swlat=" + swlat.ToString(CultureInfo.InvariantCulture) + "&swlong=" + swlong.ToString(CultureInfo.InvariantCulture) + filter);
            if (poievent == null)
            {
                return new PoiEvent{ events = new List<Models.EventOccurrence>(), pois = new List<Models.Poi>()};
            }
            return poievent;
        }

        /// <summary>
        /// Point query against attractions/near, with the same verbatim filter suffix and the same
        /// empty-result fallback as the bounding-box overload.
        /// </summary>
        public static async System.Threading.Tasks.Task<PoiEvent> GetPoiEvent(double lat, double lon, string filter)
        {
            ClientHttp<PoiEvent> client = new ClientHttp<PoiEvent>();
            PoiEvent poievent = await client.getResult(StaticParameters.BASE_URL + "/api/v1/attractions/near?latitude=" + lat.ToString(CultureInfo.InvariantCulture) + "&longitude=" + lon.ToString(CultureInfo.InvariantCulture) + filter);
            if (poievent == null)
            {
                return new PoiEvent { events = new List<Models.EventOccurrence>(), pois = new List<Models.Poi>() };
            }
            return poievent;
        }

        /// <summary>
        /// Posts the registration form and returns the server's reply as a string from
        /// postRegistration, not as a parsed model.
        /// </summary>
        public static async Task<string> register(string name, string surname, string email, string password, string password_confirmation)
        {
            FormUrlEncodedContent formcontent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("name", name),
                new KeyValuePair<string, string>("surname", surname),
                new KeyValuePair<string, string>("email", email),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("password_confirmation", password_confirmation),
            });

            ClientHttp<string> client = new ClientHttp<string>();
            string url = StaticParameters.BASE_URL + "/api/v1/user";
            return await client.postRegistration(url, formcontent);
        }

        /// <summary>
        /// Needs a token. The type parameter is added only for POI, EVENT and ITINERARY, so any
        /// other CaltezaType sends the request with just the id.
        /// </summary>
        public static async System.Threading.Tasks.Task<Review> GetMyReview(int id, CaltezaType type, string token)
        {
            ClientHttp<Review> client = new ClientHttp<Review>();
            var url = StaticParameters.BASE_URL + "/api/v1/logged/review/my?&id=" + id;
            if (type == CaltezaType.POI)
            {
                url = url + "&type=poi";
            }
            else if (type == CaltezaType.EVENT)
            {
                url = url + "&type=event";
            }
            else if (type == CaltezaType.ITINERARY)
            {
                url = url + "&type=itinerary";
            }
            return await client.getResult(url, token);
        }

        /// <summary>
        /// The whole ItineraryLog is serialized to JSON and sent as one form field named log in a
        /// PUT, with the itinerary bag id in the query string.
        /// </summary>
        public static async System.Threading.Tasks.Task<ItineraryLog> UpdateItineraryLog(ItineraryLog log, int id, string token)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            parameters.Add("log", JsonConvert.SerializeObject(log));

            Console.WriteLine("LOG ITINERARIO = " + JsonConvert.SerializeObject(log));

            ClientHttp<ItineraryLog> api = new ClientHttp<ItineraryLog>();

            FormUrlEncodedContent param = new FormUrlEncodedContent(parameters);

            string url = StaticParameters.BASE_URL + "/api/v1/logged/itinerarybag/log?id=" + id.ToString();

            return await api.putData(url, param, token);
        }

        /// <summary>
        /// Edits an existing review with a PUT to the same endpoint that SendNewReview posts to; it
        /// sends only the id, the feedback score and the text, with no type field.
        /// </summary>
        public static async System.Threading.Tasks.Task<Review> UpdateReview(int id, int valutation, string content, string token)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();

            postData.Add("id", id.ToString());

            postData.Add("feedback", valutation.ToString());

            postData.Add("content", content);

            ClientHttp<Review> api = new ClientHttp<Review>();

            FormUrlEncodedContent param = new FormUrlEncodedContent(postData);

            string url = StaticParameters.BASE_URL + "/api/v1/logged/review";

            return await api.putData(url, param, token);
        }

        /// <summary>
        /// Creates a review with a POST and, unlike UpdateReview, includes type as a raw string
        /// rather than a CaltezaType. postData takes the token before the content, while putData
        /// takes it last.
        /// </summary>
        public static async System.Threading.Tasks.Task<Review> SendNewReview(int id, string type, int valutation, string content, string token)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();

            postData.Add("id", id.ToString());

            postData.Add("type", type);

            postData.Add("feedback", valutation.ToString());

            postData.Add("content", content);

            ClientHttp<Review> api = new ClientHttp<Review>();

            FormUrlEncodedContent param = new FormUrlEncodedContent(postData);

            string url = StaticParameters.BASE_URL + "/api/v1/logged/review";

            return await api.postData(url, token, param);
        }

        /// <summary>
        /// Anonymous version of GetMyReview, with the same type mapping and no token.
        /// </summary>
        public static async System.Threading.Tasks.Task<Reviews> GetReviews(int id, CaltezaType type)
        {
            ClientHttp<Reviews> client = new ClientHttp<Reviews>();
            var url = StaticParameters.BASE_URL + "/api/v1/reviews?id=" + id;
            if (type == CaltezaType.POI)
            {
                url = url + "&type=poi";
            }
            else if (type == CaltezaType.EVENT)
            {
                url = url + "&type=event";
            }
            else if (type == CaltezaType.ITINERARY)
            {
                url = url + "&type=itinerary";
            }
            return await client.getResult(url);
        }

        /// <summary>
        /// Takes a complete URL as given instead of building one from BASE_URL.
        /// </summary>
        public static async System.Threading.Tasks.Task<Reviews> GetPageReviews(String url)
        {
            ClientHttp<Reviews> client = new ClientHttp<Reviews>();
            return await client.getResult(url);
        }

        /// <summary>
        /// Always sends adjacency=true together with the POI id.
        /// </summary>
        public static async System.Threading.Tasks.Task<Poi> GetPoiDetail(int id)
        {
            ClientHttp<Poi> client = new ClientHttp<Poi>();
            return await client.getResult(StaticParameters.BASE_URL + "/api/v1/poi?id=" + id + "&adjacency=true");
        }

        /// <summary>
        /// This and the building, floor, room, showcase, artefact and event lookups that follow
        /// share one anonymous pattern: the id goes in the query, and the response is deserialized
        /// into the matching model.
        /// </summary>
        public static async System.Threading.Tasks.Task<Building> GetBuildingDetail(int id)
        {
            ClientHttp<Building> client = new ClientHttp<Building>();
            return await client.getResult(StaticParameters.BASE_URL + "/api/v1/building?id=" + id);
        }

        public static async System.Threading.Tasks.Task<Floor> GetFloorDetail(int id)
        {
            ClientHttp<Floor> client = new ClientHttp<Floor>();
            return await client.getResult(StaticParameters.BASE_URL + "/api/v1/floor?id=" + id);
        }

        public static async System.Threading.Tasks.Task<Room> GetRoomDetail(int id)
        {
            ClientHttp<Room> client = new ClientHttp<Room>();
            return await client.getResult(StaticParameters.BASE_URL + "/api/v1/room?id=" + id);
        }

        public static async System.Threading.Tasks.Task<ShowCase> GetShowcaseDetail(int id)
        {
            ClientHttp<ShowCase> client = new ClientHttp<ShowCase>();
            return await client.getResult(StaticParameters.BASE_URL + "/api/v1/showcase?id=" + id);
        }

        public static async System.Threading.Tasks.Task<Artefact> GetArtefactDetail(int id)
        {
            ClientHttp<Artefact> client = new ClientHttp<Artefact>();
            return await client.getResult(StaticParameters.BASE_URL + "/api/v1/artefact?id=" + id);
        }

        public static async System.Threading.Tasks.Task<EventOccurrence> GetEventDetail(int id)
        {
            ClientHttp<EventOccurrence> client = new ClientHttp<EventOccurrence>();
            return await client.getResult(StaticParameters.BASE_URL + "/api/v1/event?id=" + id);
        }

        /// <summary>
        /// Unpacks MapBounds into the coordinate overload; whatever getResult returns is passed
        /// straight through, with no empty-result fallback.
        /// </summary>
        public static async Task<PoiEvent> GetPoiEvent(MapBounds bounds)
        {
            return await GetPoiEvent(bounds.ne.Latitude, bounds.ne.Longitude, bounds.sw.Latitude, bounds.sw.Longitude);
        }

        public static async Task<PoiEvent> GetPoiEvent(MapBounds bounds, string filter)
        {
            return await GetPoiEvent(bounds.ne.Latitude, bounds.ne.Longitude, bounds.sw.Latitude, bounds.sw.Longitude, filter);
        }

        /// <summary>
        /// Fetches the signed-in profile; ApplicationModel.login calls it right after Login with
        /// the new token.
        /// </summary>
        public static async System.Threading.Tasks.Task<Me> GetMe(string token)
        {
            ClientHttp<Me> client = new ClientHttp<Me>();
            return await client.getResult(StaticParameters.BASE_URL + "/api/v1/logged/user/me", token);
        }

        /// <summary>
        /// Multipart upload: the media stream goes in the image_profile part under the file name
        /// avatar.jpeg, and the user id is a separate text part. The using declaration disposes the
        /// content, and with it the nested stream content, when the method returns after the
        /// request completes.
        /// </summary>
        public static async Task<Me> UpdateImage(string token, User user_data, MediaFile mediafile)
        {
            using MultipartFormDataContent content = new MultipartFormDataContent();

            content.Add(new StreamContent(mediafile.GetStream()), "image_profile", "avatar.jpeg");

            content.Add(new StringContent(user_data.id.ToString()), "id");

            ClientHttp<Me> client = new ClientHttp<Me>();
            return await client.updateImage(StaticParameters.BASE_URL + "/api/v1/logged/user/avatar", content, token);
        }

        /// <summary>
        /// Flattens the preferences into id lists for categories and transport means. preferences
        /// and both lists must be non-null, or a NullReferenceException escapes to the caller,
        /// where updateData catches it. accessibility is sent as 1 whatever user_data holds.
        /// </summary>
        public static async Task<Me> UpdateMe(string token, User user_data)
        {
            List<int> ids = new List<int>();
            List<int> id_transports = new List<int>();
            Dictionary<object, object> userdata;

            foreach(Category category in user_data.preferences.favourite_categories)
            {
                ids.Add(category.id);
            }

            foreach(TransportMeans m in user_data.preferences.favourite_transport_means)
            {
                id_transports.Add(m.id);
            }

            userdata = new Dictionary<object, object>
            {
                {"id", user_data.id},
                {"name", user_data.name},                
                {"surname", user_data.surname},
                {"adults", user_data.preferences.adults},
                {"young_people", user_data.preferences.young_people},
                {"child", user_data.preferences.child},
                {"accessibility", 1},
                {"favourite_categories", ids},
                {"favourite_transport", id_transports },
            };

            ClientHttp<Me> client = new ClientHttp<Me>();
            return await client.updateData(StaticParameters.BASE_URL + "/api/v1/logged/user/me", userdata, token);
        }

        /// <summary>
        /// PLAN_URL already ends with ?, so instance.getString() must supply the query string. The
        /// request goes to the tour planner, not to BASE_URL.
        /// </summary>
        public static async Task<Tourplan> CreateTourplan(TourplanInstance instance)
        {
            ClientHttp<TourplanSolution> client = new ClientHttp<TourplanSolution>();
            var tourplan = await client.CreateTourPlanSolution(StaticParameters.PLAN_URL + instance.getString());
            Console.WriteLine(StaticParameters.PLAN_URL + instance.getString());
            return tourplan;
        }

        public static async Task<Tourplan> GetTourplan(int id, string token)
        {
            ClientHttp<Tourplan> client = new ClientHttp<Tourplan>();
            return await client.getResult(StaticParameters.BASE_URL + "/api/v1/logged/tourplan?id=" + id.ToString(), token);
        }

        /// <summary>
        /// getResults is given the key results, the same key GetTypes uses.
        /// </summary>
        public static async Task<List<Category>> GetCategories()
        {
            ClientHttp<Category> client = new ClientHttp<Category>();
            string url = StaticParameters.BASE_URL + "/api/v1/categories";
            return await client.getResults(url, "results");
            
        }

        /// <summary>
        /// Makes two sequential requests on one client, POI types first and then event types. Each
        /// item's type is overwritten with the matching CaltezaType, so the two kinds stay
        /// distinguishable after merging. A null list is skipped, so the result is never null but
        /// may be empty; for example, 4 POI types and 2 event types give a 6-item list with the POI
        /// ones first.
        /// </summary>
        public static async Task<List<PoiOrEventType>> GetTypes()
        {
            var request = new ClientHttp<PoiOrEventType>();
            List<PoiOrEventType> poiTypes = await request.getResults(StaticParameters.BASE_URL + "/api/v1/types?type=poi", "results");
            List<PoiOrEventType> eventTypes = await request.getResults(StaticParameters.BASE_URL + "/api/v1/types?type=event", "results");
            List<PoiOrEventType> types = new List<Models.PoiOrEventType>();
            if (poiTypes != null)
            {
                for (int i = 0; i < poiTypes.Count; i++)
                {
                    poiTypes[i].type = CaltezaType.POI;
                    types.Add(poiTypes[i]);
                }
            }
            if (eventTypes != null)
            {
                for (int i = 0; i < eventTypes.Count; i++)
                {
                    eventTypes[i].type = CaltezaType.EVENT;
                    types.Add(eventTypes[i]);
                }
            }
            return types;
        }

        /// <summary>
        /// Forward geocoding through Nominatim's search endpoint; name is placed in the URL path as
        /// given.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<NominatimValue>> GetNominatimByName(string name)
        {
            ClientHttp<NominatimValue> request = new ClientHttp<NominatimValue>();

            Console.WriteLine(StaticParameters.NOMINATIM_URL + "/search/" + name + "?format=json");
            return await request.getNominatim(StaticParameters.NOMINATIM_URL + "/search/" + name + "?format=json");
        }

        /// <summary>
        /// Reverse geocoding. The coordinates are formatted with the invariant culture, like the
        /// map queries, and the reply comes back as one NominatimValue.
        /// </summary>
        public static async System.Threading.Tasks.Task<NominatimValue> GetNominatimValue(double latitude, double longitude)
        {
            ClientHttp<NominatimValue> request = new ClientHttp<NominatimValue>();

            NominatimValue place = await request.getNominatimValue(StaticParameters.NOMINATIM_URL + "/reverse/?format=json&lat=" + latitude.ToString(CultureInfo.InvariantCulture) + "&lon=" + longitude.ToString(CultureInfo.InvariantCulture));

            Console.WriteLine(StaticParameters.NOMINATIM_URL + "/reverse/?format=json&lat=" + latitude.ToString(CultureInfo.InvariantCulture) + "&lon=" + longitude.ToString(CultureInfo.InvariantCulture));

            return place;
        }

        /// <summary>
        /// The form fields are login and password; postResultLogin returns the Authentication whose
        /// token every logged-in call needs.
        /// </summary>
        public static async System.Threading.Tasks.Task<Authentication> Login(string username, string password)
        {
            FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("login", username),
                new KeyValuePair<string, string>("password", password),
            });
            ClientHttp<Authentication> client = new ClientHttp<Authentication>();
            return await client.postResultLogin(StaticParameters.BASE_URL + "/api/auth/login", content);
        }

        /// <summary>
        /// The itinerary is serialized to JSON and sent as the single form field data; the bool
        /// result comes straight from postData.
        /// </summary>
        public static async Task<bool>  SaveItinerary(Itinerary it, String token)
        {
            string data = JsonConvert.SerializeObject(it);

            FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("data", data),
            });

            ClientHttp<bool> client = new ClientHttp<bool>();
            String url = StaticParameters.BASE_URL + "/api/v1/logged/itinerary";
            return await client.postData(url, token, content);
        }

        /// <summary>
        /// Sends activation_status with a PUT. The reply from putData is not inspected, so true
        /// means only that the call finished without throwing.
        /// </summary>
        public static async Task<bool> ActivateItinerary(int id, int status, String token)
        {
            Dictionary<string, string> postparameters = new Dictionary<string, string>();

            postparameters.Add("activation_status", status.ToString());

            ClientHttp<string> api = new ClientHttp<string>();
            FormUrlEncodedContent param = new FormUrlEncodedContent(postparameters);
            string url = StaticParameters.BASE_URL + "/api/v1/logged/itinerarybag/status?id=" + id;

            await api.putData(url, param, token);

            return true;
        }

        /// <summary>
        /// date_start and date_end are sent as the decimal text of their long values; data is an
        /// already-serialized string and is passed through unchanged.
        /// </summary>
        public static async Task<bool> SaveTourplan(string name, long date_start, long date_end, String data, String token)
        {
            FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("name", name),
                new KeyValuePair<string, string>("date_start", date_start.ToString()),
                new KeyValuePair<string, string>("date_end", date_end.ToString()),
                new KeyValuePair<string, string>("data", data),
            });

            ClientHttp<bool> client = new ClientHttp<bool>();
            String url = StaticParameters.BASE_URL + "/api/v1/logged/tourplan";
            return await client.postData(url, token, content);
        }

        public static async System.Threading.Tasks.Task<Itinerary> GetItinerary(int id, string token)
        {
            ClientHttp<Itinerary> client = new ClientHttp<Itinerary>();
            var url = StaticParameters.BASE_URL + "/api/v1/itinerary/?id=" + id;
            return await client.getResult(url);
        }

        /// <summary>
        /// Makes two sequential authenticated requests, itineraries first and then bag items, and
        /// combines them into a Bag. An exception in either one propagates, so no partial Bag is
        /// returned.
        /// </summary>
        public static async System.Threading.Tasks.Task<Bag> GetBag(string token)
        {
            ClientHttp<Itinerary> clientItinerary = new ClientHttp<Itinerary>();
            var url = StaticParameters.BASE_URL + "/api/v1/logged/itineraries";
            List<Itinerary> itineraries = await clientItinerary.getResultList(url, token);
            ClientHttp<BagItem> client = new ClientHttp<BagItem>();
            url = StaticParameters.BASE_URL + "/api/v1/logged/bag/me";

            return new Bag(await client.getResultList(url, token), itineraries);
        }

        /// <summary>
        /// Both delete calls put the id in the path, not in the query: DeleteItem targets the
        /// itinerary bag entry, and DeleteItinerary targets the itinerary itself.
        /// </summary>
        public static async Task<bool> DeleteItem(int id, string token)
        {
            ClientHttp<bool> client = new ClientHttp<bool>();
            var url = StaticParameters.BASE_URL + "/api/v1/logged/itinerarybag/" + id;
            return await client.delete(url, token);
        }

        public static async Task<bool> DeleteItinerary(int id, string token)
        {
            ClientHttp<bool> client = new ClientHttp<bool>();
            var url = StaticParameters.BASE_URL + "/api/v1/logged/itinerary/" + id;
            return await client.delete(url, token);
        }

        /// <summary>
        /// Sends the RGraph request to the shortest-path service on ITACA_BASE_URL instead of the
        /// main backend.
        /// </summary>
        public static async System.Threading.Tasks.Task<Graph> GetGraph(RGraph rGraph)
        {
            ClientHttp<Graph> client = new ClientHttp<Graph>();
            var url = StaticParameters.ITACA_BASE_URL + "/shortestpath/oriented-graph";
            return await client.orientedGraph(url, rGraph);
        }

        /// <summary>
        /// Uploads the accumulated LogUserAction to the log endpoint without a token.
        /// </summary>
        public static async Task<string> CreateLog(LogUserAction logUserAction)
        {
            ClientHttp<string> client = new ClientHttp<string>();
            return await client.postLog(StaticParameters.BASE_URL + "/api/v1/log", logUserAction);
        }

        /// <summary>
        /// RECOMMENDERSYSTEM ends with /, so the user id becomes the final path segment; for
        /// example, id 42 gives .../get/42.
        /// </summary>
        public static async System.Threading.Tasks.Task<RecommenderSystem> GetRecommendations(int id_user)
        {
            ClientHttp<RecommenderSystem> client = new ClientHttp<RecommenderSystem>();
            return await client.getRSResult(StaticParameters.RECOMMENDERSYSTEM + id_user.ToString());
        }


    }
}
