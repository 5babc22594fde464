// Stand-in for CalteZa's servers: builds the one loopback server that plays the REST API, the tour
// planner, the indoor shortest-path service, the recommender, place search and the totems node,
// and shapes the JSON documents they answer with.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CaltezaServer
{
    /// <summary>
    /// The server's state: the data file's documents and, in memory, what users create. Every
    /// handler works on it under a lock on the instance.
    /// </summary>
    public class Store
    {
        public JsonObject Data;
        public JsonArray Users, Reviews, Itineraries, BagItems, Tourplans, Logs = new JsonArray();
        public JsonObject Totems;
        public readonly Dictionary<string, int> Tokens = new Dictionary<string, int>();
        public readonly Dictionary<string, byte[]> Avatars = new Dictionary<string, byte[]>();
        /// <summary>Buildings, floors, rooms, showcases and artefacts ("cho") by kind and id.</summary>
        public readonly Dictionary<string, Dictionary<int, JsonObject>> Parts = new Dictionary<string, Dictionary<int, JsonObject>>();

        public Store(string file)
        {
            Data = JsonNode.Parse(File.ReadAllText(file), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
            Users = Arr(Data, "users");
            Reviews = Arr(Data, "reviews");
            Itineraries = Arr(Data, "itineraries");
            BagItems = Arr(Data, "bag_items");
            Tourplans = Arr(Data, "tourplans");
            Totems = Data["totems"] as JsonObject ?? new JsonObject();
            foreach (var poi in Pois)
                Index(poi);
        }

        public JsonArray Pois => (JsonArray)Data["pois"];
        public JsonArray Events => (JsonArray)Data["events"];

        private static JsonArray Arr(JsonObject o, string key) => o[key] as JsonArray ?? (JsonArray)(o[key] = new JsonArray());

        private void Index(JsonNode node)
        {
            foreach (var kind in new[] { "buildings", "floors", "rooms", "showcases", "cho" })
                foreach (var part in node[kind] as JsonArray ?? new JsonArray())
                {
                    if (!Parts.ContainsKey(kind))
                        Parts[kind] = new Dictionary<int, JsonObject>();
                    Parts[kind][Server.Int(part["id"])] = part.AsObject();
                    Index(part);
                }
        }

        public static JsonObject Find(JsonArray a, int id) => a.FirstOrDefault(n => Server.Int(n["id"]) == id)?.AsObject();

        public static int NextId(JsonArray a) => a.Count == 0 ? 1 : a.Max(n => Server.Int(n["id"])) + 1;

        public JsonObject Category(int id) => Find((JsonArray)Data["categories"], id);

        public JsonObject Type(int id) => Find((JsonArray)Data["types"]["poi"], id) ?? Find((JsonArray)Data["types"]["event"], id);

        /// <summary>The user whose token the header carries: "authorization Bearer TOKEN" as the app sends it, or "Bearer TOKEN".</summary>
        public JsonObject UserOf(HttpRequest req)
        {
            var h = req.Headers.Authorization.ToString();
            var i = h.IndexOf("Bearer ", StringComparison.OrdinalIgnoreCase);
            return i >= 0 && Tokens.TryGetValue(h.Substring(i + 7).Trim(), out var id) ? Find(Users, id) : null;
        }
    }

    /// <summary>A request as the handlers see it: its form or JSON body already read.</summary>
    public record Call(HttpRequest Req, IFormCollection Form, JsonNode Json)
    {
        public IQueryCollection Query => Req.Query;
        public string Field(string key) => Form != null && Form.ContainsKey(key) ? Form[key].ToString() : null;
        public string BaseUrl => Req.Scheme + "://" + Req.Host;
    }

    public static class Server
    {
        #region Create
        public static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// Builds the server listening on <paramref name="url"/> with the documents of
        /// <paramref name="dataFile"/> (default: data.json beside the program); what users create
        /// lives as long as the instance. The <see cref="Store"/> is a service of the app.
        /// </summary>
        public static WebApplication Create(string url, string dataFile = null)
        {
            var store = new Store(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            Api.Map(app, store);
            Services.Map(app, store);
            app.MapGet("/media/{**file}", (string file) => Media.Placeholder(file));
            app.MapGet("/storage/avatars/{file}", (string file) =>
            {
                lock (store)
                    return store.Avatars.TryGetValue(file, out var bytes) ? Results.Bytes(bytes, "image/jpeg") : Results.NotFound();
            });
            return app;
        }

        /// <summary>
        /// A handler under the store's lock, its form or JSON body read first; with
        /// <paramref name="logged"/> the token must name a user, else 401.
        /// </summary>
        public static Delegate Handle(Store store, bool logged, Func<Call, JsonObject, IResult> handle)
        {
            Func<HttpRequest, Task<IResult>> d = async req =>
            {
                // A body is tried as JSON whatever its content type (the totems node takes JSON as
                // Firebase does), and read as a form when it says it is one.
                JsonNode json = null;
                if (HttpMethods.IsPost(req.Method) || HttpMethods.IsPut(req.Method))
                {
                    req.EnableBuffering();
                    try { json = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()); }
                    catch (JsonException) { }
                    req.Body.Position = 0;
                }
                IFormCollection form = req.HasFormContentType ? await req.ReadFormAsync() : null;
                var call = new Call(req, form, json);
                lock (store)
                {
                    var user = store.UserOf(req);
                    return logged && user == null ? Reply(call, null, "Accesso non autorizzato: effettua il login.", 401) : handle(call, user);
                }
            };
            return d;
        }
        #endregion

        #region Replies
        /// <summary>The API's envelope {status_code, message, results}, with the same HTTP status.</summary>
        public static IResult Reply(Call c, JsonNode results, string message = "OK", int code = 200) =>
            Bare(c, new JsonObject { ["status_code"] = code, ["message"] = message, ["results"] = results?.DeepClone() }, code);

        /// <summary>A body without envelope; paths of served files ("/media/…", "/storage/…") become absolute URLs.</summary>
        public static IResult Bare(Call c, JsonNode body, int code = 200)
        {
            body = body?.DeepClone();
            Absolute(body, c.BaseUrl);
            return Results.Text(body?.ToJsonString(JsonOut) ?? "null", "application/json; charset=utf-8", null, code);
        }

        private static void Absolute(JsonNode node, string baseUrl)
        {
            if (node is JsonObject o)
                foreach (var key in o.Select(p => p.Key).ToList())
                {
                    if (o[key] is JsonValue v && v.TryGetValue(out string s) && (s.StartsWith("/media/") || s.StartsWith("/storage/")))
                        o[key] = baseUrl + s;
                    else
                        Absolute(o[key], baseUrl);
                }
            else if (node is JsonArray a)
                foreach (var item in a)
                    Absolute(item, baseUrl);
        }
        #endregion

        #region Values
        public static int Int(JsonNode n) => n == null ? 0 : n.GetValueKind() == JsonValueKind.String ? int.Parse(n.GetValue<string>(), CultureInfo.InvariantCulture) : n.GetValue<int>();

        public static double Dbl(JsonNode n) => n.GetValueKind() == JsonValueKind.String ? double.Parse(n.GetValue<string>(), CultureInfo.InvariantCulture) : n.GetValue<double>();

        public static string Str(JsonNode n) => n?.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n?.ToJsonString();

        public static int? ParseInt(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;

        public static double? ParseDbl(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

        public static DateTime? ParseDate(string s) => DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

        public static JsonArray Ints(IEnumerable<int> ids) => new JsonArray(ids.Select(i => (JsonNode)i).ToArray());

        /// <summary>Great-circle distance in km.</summary>
        public static double Km(double lat1, double lon1, double lat2, double lon2)
        {
            double Radians(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Radians(lat2 - lat1) / 2), 2) + Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Pow(Math.Sin(Radians(lon2 - lon1) / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Sqrt(a));
        }

        public static (double lat, double lon) Position(JsonNode item) => (Dbl(item["geoposition"]["latitude"]), Dbl(item["geoposition"]["longitude"]));
        #endregion

        #region Documents
        /// <summary>Average feedback of an object's reviews: rating.averages ("." decimal text), star and ave_feedback.</summary>
        public static void Rate(Store s, JsonObject o, string type, int id)
        {
            var f = s.Reviews.Where(r => Str(r["type"]) == type && Int(r["object_id"]) == id).Select(r => Int(r["feedback"])).ToList();
            var avg = f.Count == 0 ? 0 : Math.Round(f.Average(), 1);
            o["rating"] = new JsonObject { ["averages"] = avg.ToString(CultureInfo.InvariantCulture), ["count"] = f.Count };
            o["star"] = avg;
            o["ave_feedback"] = avg;
        }

        private static void Expand(Store s, JsonObject o)
        {
            o["type"] = s.Type(Int(o["type_id"]))?.DeepClone();
            o["categories"] = new JsonArray(o["category_ids"].AsArray().Select(c => s.Category(Int(c))?.DeepClone()).ToArray());
            o.Remove("type_id");
            o.Remove("category_ids");
        }

        /// <summary>
        /// A point of interest: on the map without its inner structure; in detail with buildings,
        /// artefacts ("cho") and the events held there, the rooms' adjacency only when asked.
        /// </summary>
        public static JsonObject PoiOut(Store s, JsonNode poi, bool detail = false, bool adjacency = false)
        {
            var o = poi.DeepClone().AsObject();
            var id = Int(o["id"]);
            Expand(s, o);
            Rate(s, o, "poi", id);
            if (!detail)
            {
                o.Remove("buildings");
                o.Remove("cho");
                return o;
            }
            o["events"] = new JsonArray(s.Events.Where(e => Int(e["poi_id"]) == id).Select(e => (JsonNode)EventOut(s, e)).ToArray());
            if (!adjacency)
                foreach (var room in (o["buildings"] as JsonArray ?? new JsonArray()).SelectMany(b => b["floors"].AsArray()).SelectMany(f => f["rooms"].AsArray()))
                    room.AsObject().Remove("adjacency");
            return o;
        }

        /// <summary>
        /// An event occurrence: its event (name, type), the POI that hosts it and its position (its
        /// own or the POI's).
        /// </summary>
        public static JsonObject EventOut(Store s, JsonNode ev)
        {
            var o = ev.DeepClone().AsObject();
            Expand(s, o);
            Rate(s, o, "event", Int(o["id"]));
            o["event"] = new JsonObject { ["id"] = o["id"].DeepClone(), ["name"] = o["name"].DeepClone(), ["type"] = o["type"]?.DeepClone() };
            var poi = Store.Find(s.Pois, Int(o["poi_id"]));
            if (poi != null)
            {
                o["poi"] = new JsonObject { ["id"] = poi["id"].DeepClone(), ["name"] = poi["name"].DeepClone(), ["geoposition"] = poi["geoposition"].DeepClone(), ["icon"] = poi["icon"]?.DeepClone() };
                o["geoposition"] ??= poi["geoposition"].DeepClone();
            }
            return o;
        }

        /// <summary>A user without password; preferences with the category and transport objects.</summary>
        public static JsonObject UserOut(Store s, JsonNode u)
        {
            var p = u["preferences"];
            return new JsonObject
            {
                ["id"] = u["id"].DeepClone(),
                ["name"] = u["name"].DeepClone(),
                ["surname"] = u["surname"].DeepClone(),
                ["email"] = u["email"].DeepClone(),
                ["username"] = u["email"].DeepClone(),
                ["avatar"] = u["avatar"]?.DeepClone(),
                ["preferences"] = new JsonObject
                {
                    ["accessibility"] = p["accessibility"].DeepClone(),
                    ["adults"] = p["adults"].DeepClone(),
                    ["young_people"] = p["young_people"].DeepClone(),
                    ["child"] = p["child"].DeepClone(),
                    ["favourite_categories"] = new JsonArray(p["favourite_categories"].AsArray().Select(c => s.Category(Int(c))?.DeepClone()).ToArray()),
                    ["favourite_transport_means"] = new JsonArray(p["favourite_transport"].AsArray().Select(t => Store.Find((JsonArray)s.Data["transport_means"], Int(t))?.DeepClone()).ToArray())
                }
            };
        }

        /// <summary>Me: the user and the lists the profile offers to choose from.</summary>
        public static JsonObject MeOut(Store s, JsonNode u) => new JsonObject
        {
            ["user_data"] = UserOut(s, u),
            ["categories"] = s.Data["categories"].DeepClone(),
            ["transport_means"] = s.Data["transport_means"].DeepClone()
        };
        #endregion
    }
}
