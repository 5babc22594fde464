// Stand-in for the outside services CalteZa calls: the tour planner (/plan), the indoor
// shortest-path service (/shortestpath/oriented-graph), the recommender (/api/rs/get/{id}), place
// search and reverse look-up in nominatim's form (/nominatim/search/{name}, /nominatim/reverse),
// the Firebase-style totems node (/totems.json, /totems/{key}.json), and the media files.
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using static CaltezaServer.Server;

namespace CaltezaServer
{
    internal static class Services
    {
        /// <summary>Average speed between stops, km/h.</summary>
        private const double Speed = 30;
        private static readonly TimeSpan DayStart = TimeSpan.FromHours(9), DayEnd = TimeSpan.FromHours(19);

        public static void Map(WebApplication app, Store s)
        {
            app.MapGet("/plan", Handle(s, false, (c, _) => Plan(s, c)));
            app.MapPost("/shortestpath/oriented-graph", Handle(s, false, (c, _) => ShortestPath(c)));
            app.MapGet("/api/rs/get/{id}", Handle(s, false, (c, _) => Recommend(s, c, ParseInt((string)c.Req.RouteValues["id"]) ?? 0)));
            app.MapGet("/nominatim/search/{**name}", Handle(s, false, (c, _) => Search(s, c, (string)c.Req.RouteValues["name"])));
            app.MapGet("/nominatim/reverse", Handle(s, false, (c, _) => Reverse(s, c)));

            // The Firebase-style node: GET gives the node's JSON, PUT stores the body (null removes a key).
            app.MapGet("/totems.json", Handle(s, false, (c, _) => Bare(c, s.Totems)));
            // Only GET of the whole node and PUT of one key are mapped here. The Firebase Realtime
            // Database REST API also answers GET at any deeper path, such as /totems/{key}.json,
            // and accepts PATCH, POST and DELETE; those requests find no route in this stub.
            app.MapPut("/totems/{key}.json", Handle(s, false, (c, _) =>
            {
                var key = (string)c.Req.RouteValues["key"];
                if (c.Json == null)
                    s.Totems.Remove(key);
                else
                    s.Totems[key] = c.Json.DeepClone();
                return Bare(c, c.Json);
            }));
        }

        #region Planner
        /// <summary>
        /// Plans a tour of the chosen POIs (poi=id,id,…): from departurepoint, always to the nearest
        /// place not yet visited that still fits, each visit lasting the POI's visit_duration, within
        /// departuredate+departuretime … arrivaldate+arrivaltime, days from 09:00 to 19:00 between,
        /// leaving time on the last day to reach arrivalpoint; tickets (price) within maxcost.
        /// Visits carry enter/exit as .NET ticks of the local clock, as the app reads them; the
        /// request comes back as "instance".
        /// </summary>
        private static IResult Plan(Store s, Call c)
        {
            var q = c.Query;
            DateTime? At(string date, string time) => ParseDate(q[date] + " " + q[time]);
            (double lat, double lon)? Point(string key)
            {
                var p = q[key].ToString().Split(',');
                return p.Length == 2 && ParseDbl(p[0]) is double lat && ParseDbl(p[1]) is double lon ? (lat, lon) : null;
            }
            var start = At("departuredate", "departuretime");
            var end = At("arrivaldate", "arrivaltime");
            var from = Point("departurepoint");
            var to = Point("arrivalpoint");
            if (start == null || end == null || from == null || to == null)
                return Bare(c, new JsonObject { ["error"] = "Parametri mancanti o non validi: departuredate, departuretime, arrivaldate, arrivaltime, departurepoint, arrivalpoint." }, 400);
            if (end <= start)
                return Bare(c, new JsonObject { ["error"] = "L'arrivo deve seguire la partenza." }, 400);
            var budget = ParseDbl(q["maxcost"]) ?? double.MaxValue;
            var ids = q["poi"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Select(ParseInt).Where(i => i != null).Select(i => i.Value).Distinct().ToList();
            var todo = ids.Select(id => Store.Find(s.Pois, id)).Where(p => p != null).ToList();

            TimeSpan Travel(double km) => TimeSpan.FromMinutes(Math.Ceiling(km / Speed * 60));
            double KmTo((double lat, double lon) a, JsonNode p) => Km(a.lat, a.lon, Position(p).lat, Position(p).lon);
            var visits = new JsonArray();
            var pos = from.Value;
            var t = start.Value;
            double cost = 0, total = 0;
            while (todo.Count > 0)
            {
                var last = t.Date == end.Value.Date;
                var dayEnd = last ? end.Value : t.Date + DayEnd;
                var next = todo.Where(p => cost + Price(p) <= budget).OrderBy(p => KmTo(pos, p)).FirstOrDefault(p =>
                {
                    var exit = t + Travel(KmTo(pos, p)) + TimeSpan.FromMinutes(Minutes(p));
                    return exit + (last ? Travel(KmTo(to.Value, p)) : TimeSpan.Zero) <= dayEnd;
                });
                if (next == null)
                {
                    if (last)
                        break;
                    t = t.Date.AddDays(1) + DayStart;
                    continue;
                }
                var km = KmTo(pos, next);
                var enter = t + Travel(km);
                t = enter.AddMinutes(Minutes(next));
                visits.Add(new JsonObject
                {
                    ["type"] = "poi", ["enter"] = enter.Ticks, ["exit"] = t.Ticks,
                    ["enter_at"] = enter.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), ["exit_at"] = t.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    ["duration"] = Minutes(next), ["distance"] = Math.Round(km, 2),
                    ["poi"] = new JsonObject { ["id"] = next["id"].DeepClone(), ["extraData"] = PoiOut(s, next) }
                });
                total += km;
                cost += Price(next);
                pos = Position(next);
                todo.Remove(next);
            }
            total += Km(pos.lat, pos.lon, to.Value.lat, to.Value.lon);
            var planned = visits.Select(v => Int(v["poi"]["id"])).ToHashSet();
            return Bare(c, new JsonObject
            {
                ["instance"] = new JsonObject(new[] { "departuredate", "arrivaldate", "departuretime", "arrivaltime", "departurepoint", "arrivalpoint", "maxcost", "preference", "poi" }
                    .Select(k => KeyValuePair.Create(k, (JsonNode)q[k].ToString()))),
                ["visits"] = visits,
                ["unscheduled"] = Ints(ids.Where(i => !planned.Contains(i))),
                ["total_distance"] = Math.Round(total, 2),
                ["total_cost"] = cost
            });
        }

        private static int Minutes(JsonNode poi) => poi["visit_duration"] == null ? 60 : Int(poi["visit_duration"]);

        private static double Price(JsonNode poi) => poi["price"] == null ? 0 : Dbl(poi["price"]);
        #endregion

        #region Shortest path
        /// <summary>
        /// Dijkstra over the oriented graph posted: {nodes:[{id, name}], edges:[{from, to, weight}],
        /// source, destination}. Answers {shortestPath:[{id, name, distance}], distance}.
        /// </summary>
        private static IResult ShortestPath(Call c)
        {
            var g = c.Json;
            if (g?["nodes"] is not JsonArray nodes || g["edges"] is not JsonArray edges || g["source"] == null || g["destination"] == null)
                return Bare(c, new JsonObject { ["error"] = "Grafo non valido: servono nodes, edges, source e destination." }, 400);
            var names = nodes.ToDictionary(n => Int(n["id"]), n => Str(n["name"]));
            int source = Int(g["source"]), goal = Int(g["destination"]);
            if (!names.ContainsKey(source) || !names.ContainsKey(goal))
                return Bare(c, new JsonObject { ["error"] = "Stanza di partenza o di arrivo assente dal grafo." }, 400);
            var links = names.Keys.ToDictionary(k => k, _ => new List<(int to, double w)>());
            foreach (var e in edges)
            {
                int a = Int(e["from"]), b = Int(e["to"]);
                if (links.ContainsKey(a) && links.ContainsKey(b))
                    links[a].Add((b, e["weight"] == null ? 1 : Dbl(e["weight"])));
            }
            var dist = new Dictionary<int, double> { [source] = 0 };
            var prev = new Dictionary<int, int>();
            var queue = new PriorityQueue<int, double>();
            queue.Enqueue(source, 0);
            while (queue.TryDequeue(out var n, out var d))
            {
                if (d > dist[n])
                    continue;
                foreach (var (m, w) in links[n])
                    if (!dist.TryGetValue(m, out var old) || d + w < old)
                    {
                        dist[m] = d + w;
                        prev[m] = n;
                        queue.Enqueue(m, d + w);
                    }
            }
            if (!dist.ContainsKey(goal))
                return Bare(c, new JsonObject { ["error"] = "Nessun percorso tra le stanze indicate." }, 404);
            var path = new List<int> { goal };
            while (path[0] != source)
                path.Insert(0, prev[path[0]]);
            return Bare(c, new JsonObject
            {
                ["shortestPath"] = new JsonArray(path.Select(id => (JsonNode)new JsonObject { ["id"] = id, ["name"] = names[id], ["distance"] = dist[id] }).ToArray()),
                ["distance"] = dist[goal]
            });
        }
        #endregion

        #region Recommender
        /// <summary>
        /// Ranks the POIs and the events not yet over that the user has not reviewed: 2 points per
        /// preferred category, 1 per category of something the user rated 4-5, minus 1 per category
        /// of something rated 1-2, plus a fifth of the average rating; the six best with a score.
        /// </summary>
        private static IResult Recommend(Store s, Call c, int userId)
        {
            var user = Store.Find(s.Users, userId);
            if (user == null)
                return Bare(c, new JsonObject { ["status_code"] = 404, ["message"] = "Utente non trovato." }, 404);
            var items = s.Pois.Select(p => PoiOut(s, p)).Concat(s.Events.Where(e => ParseDate(Str(e["date_end"])) >= DateTime.Now).Select(e => EventOut(s, e))).ToList();
            string Kind(JsonNode o) => o["poi_id"] == null ? "poi" : "event";
            IEnumerable<int> Cats(JsonNode o) => o["categories"].AsArray().Select(k => Int(k["id"]));
            var mine = s.Reviews.Where(r => Int(r["user_id"]) == userId).ToList();
            List<int> Rated(Func<int, bool> f) => mine.Where(r => f(Int(r["feedback"])))
                .SelectMany(r => items.Where(o => Kind(o) == Str(r["type"]) && Int(o["id"]) == Int(r["object_id"])).SelectMany(Cats)).ToList();
            var liked = Rated(f => f >= 4);
            var disliked = Rated(f => f <= 2);
            var favourite = user["preferences"]["favourite_categories"].AsArray().Select(Int).ToHashSet();
            var ranked = items
                .Where(o => !mine.Any(r => Str(r["type"]) == Kind(o) && Int(r["object_id"]) == Int(o["id"])))
                .Select(o => (o, score: Cats(o).Sum(k => (favourite.Contains(k) ? 2 : 0) + liked.Count(l => l == k) - disliked.Count(l => l == k)) + Dbl(o["star"]) / 5))
                .Where(x => x.score > 0).OrderByDescending(x => x.score).Take(6);
            return Bare(c, new JsonObject
            {
                ["status_code"] = 200,
                ["message"] = "OK",
                ["recommendations"] = new JsonArray(ranked.Select(x => (JsonNode)new JsonObject
                {
                    ["id"] = x.o["id"].DeepClone(), ["type"] = Kind(x.o), ["name"] = x.o["name"].DeepClone(),
                    ["icon"] = Str(x.o["cover"]?["path"] ?? x.o["icon"]?["path"]), ["color"] = x.o["color"]?.DeepClone(), ["score"] = Math.Round(x.score, 2)
                }).ToArray())
            });
        }
        #endregion

        #region Place search
        /// <summary>Places, then POIs (with their address), in nominatim's result form: lat/lon and boundingbox as text.</summary>
        private static List<(JsonObject place, double importance)> Places(Store s) =>
            ((JsonArray)s.Data["places"]).Select(p => (Nominatim(Int(p["place_id"]), Str(p["display_name"]), Dbl(p["lat"]), Dbl(p["lon"]), p["boundingbox"].AsArray().Select(Dbl).ToArray(), Str(p["class"]), Str(p["type"])), Dbl(p["importance"])))
            .Concat(s.Pois.Select(p =>
            {
                var (lat, lon) = Position(p);
                return (Nominatim(1000 + Int(p["id"]), Str(p["name"]) + ", " + Str(p["geoposition"]["address"]), lat, lon, new[] { lat - 0.002, lat + 0.002, lon - 0.002, lon + 0.002 }.Select(v => Math.Round(v, 6)).ToArray(), "tourism", "attraction"), 0.3);
            })).ToList();

        /// <summary>
        /// Each result holds only these seven fields, and Search adds importance. Nominatim's own
        /// results also carry fields such as licence, osm_type and osm_id.
        /// </summary>
        private static JsonObject Nominatim(int id, string name, double lat, double lon, double[] box, string cls, string type) => new JsonObject
        {
            ["place_id"] = id, ["display_name"] = name,
            ["lat"] = lat.ToString(CultureInfo.InvariantCulture), ["lon"] = lon.ToString(CultureInfo.InvariantCulture),
            ["boundingbox"] = new JsonArray(box.Select(b => (JsonNode)b.ToString(CultureInfo.InvariantCulture)).ToArray()),
            ["class"] = cls, ["type"] = type
        };

        /// <summary>Every word of the name (case and accents aside) must be in the display name; the most important first.</summary>
        private static IResult Search(Store s, Call c, string name)
        {
            string Plain(string t) => new string(t.Normalize(NormalizationForm.FormD).Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).ToArray()).ToLowerInvariant();
            var words = Plain(name ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Without a limit the stub gives up to 10 results, as Nominatim does. A larger limit
            // is used as given here, while Nominatim returns at most 40.
            var limit = ParseInt(c.Query["limit"]) ?? 10;
            var found = Places(s).Where(p => words.Length > 0 && words.All(w => Plain(Str(p.place["display_name"])).Contains(w)))
                .OrderByDescending(p => p.importance).Take(limit);
            return Bare(c, new JsonArray(found.Select(p => { p.place["importance"] = p.importance; return (JsonNode)p.place; }).ToArray()));
        }

        /// <summary>A POI within 300 m, else the smallest place whose box holds the point, else the nearest place within 50 km.</summary>
        private static IResult Reverse(Store s, Call c)
        {
            var lat = ParseDbl(c.Query["lat"]);
            var lon = ParseDbl(c.Query["lon"]);
            if (lat == null || lon == null)
                return Bare(c, new JsonObject { ["error"] = "Parametri lat e lon obbligatori." }, 400);
            double Dist(JsonObject p) => Km(lat.Value, lon.Value, Dbl(p["lat"]), Dbl(p["lon"]));
            double[] Box(JsonObject p) => p["boundingbox"].AsArray().Select(Dbl).ToArray();
            var all = Places(s).Select(p => p.place).ToList();
            // Any zoom parameter is ignored, and the stub always picks by the three steps in the
            // summary. Nominatim's reverse look-up uses zoom to set how detailed the returned
            // place is.
            var hit = all.Where(p => Str(p["class"]) == "tourism" && Dist(p) <= 0.3).OrderBy(Dist).FirstOrDefault()
                ?? all.Where(p => Str(p["class"]) != "tourism" && Box(p) is var b && lat >= b[0] && lat <= b[1] && lon >= b[2] && lon <= b[3])
                      .OrderBy(p => (Box(p)[1] - Box(p)[0]) * (Box(p)[3] - Box(p)[2])).FirstOrDefault()
                ?? all.Where(p => Str(p["class"]) != "tourism" && Dist(p) <= 50).OrderBy(Dist).FirstOrDefault();
            return Bare(c, hit ?? new JsonObject { ["error"] = "Unable to geocode" });
        }
        #endregion
    }

    /// <summary>
    /// The media files the documents name: a .png is drawn as a small tile in a colour taken from
    /// its name, a .wav is a second of silence.
    /// </summary>
    internal static class Media
    {
        public static IResult Placeholder(string file) => Path.GetExtension(file).ToLowerInvariant() switch
        {
            ".png" => Results.Bytes(Png(file), "image/png"),
            ".wav" => Results.Bytes(Wav(), "audio/wav"),
            _ => Results.NotFound()
        };

        private static byte[] Png(string name)
        {
            const int size = 16;
            var hash = name.Aggregate(17u, (h, ch) => h * 31 + ch);
            var row = new byte[1 + size * 3];
            for (var x = 0; x < size; x++)
                (row[1 + x * 3], row[2 + x * 3], row[3 + x * 3]) = ((byte)(hash >> 16), (byte)(hash >> 8), (byte)hash);
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                for (var y = 0; y < size; y++)
                    z.Write(row);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void Chunk(string type, byte[] data)
            {
                var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                png.Write(BigEndian((uint)data.Length));
                png.Write(body);
                png.Write(BigEndian(Crc(body)));
            }
            Chunk("IHDR", BigEndian(size).Concat(BigEndian(size)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk("IDAT", pixels.ToArray());
            Chunk("IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        private static uint Crc(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        private static byte[] Wav()
        {
            const int rate = 8000;
            var w = new MemoryStream();
            void Text(string t) => w.Write(Encoding.ASCII.GetBytes(t));
            void Le(int v, int bytes) => w.Write(BitConverter.GetBytes(v), 0, bytes);
            Text("RIFF"); Le(36 + rate, 4); Text("WAVEfmt "); Le(16, 4); Le(1, 2); Le(1, 2); Le(rate, 4); Le(rate, 4); Le(1, 2); Le(8, 2);
            Text("data"); Le(rate, 4);
            w.Write(Enumerable.Repeat((byte)128, rate).ToArray());
            return w.ToArray();
        }
    }
}
