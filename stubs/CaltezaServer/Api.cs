// Stand-in for CalteZa's servers: the REST API under /api (auth, places and events, details,
// users, reviews, itineraries, bag, tour plans, usage log) as the app's CaltezaAPI calls it.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using static CaltezaServer.Server;

namespace CaltezaServer
{
    internal static class Api
    {
        private const int ReviewsPerPage = 5;
        private static readonly string[] ReviewTypes = { "poi", "event", "itinerary" };

        public static void Map(WebApplication app, Store s)
        {
            #region Places and events
            app.MapGet("/api/v1/placesevents", Handle(s, false, (c, _) =>
            {
                var box = new[] { "nelat", "nelong", "swlat", "swlong" }.Select(k => ParseDbl(c.Query[k])).ToArray();
                if (box.Any(v => v == null))
                    return Reply(c, null, "Parametri nelat, nelong, swlat, swlong obbligatori.", 422);
                // The box spans from the south-west corner to the north-east one.
                double lat0 = box[2].Value, lat1 = box[0].Value, lon0 = box[3].Value, lon1 = box[1].Value;
                return Reply(c, PlacesEvents(s, c, p => p.lat >= lat0 && p.lat <= lat1 && p.lon >= lon0 && p.lon <= lon1, null));
            }));

            app.MapGet("/api/v1/attractions/near", Handle(s, false, (c, _) =>
            {
                var lat = ParseDbl(c.Query["latitude"]);
                var lon = ParseDbl(c.Query["longitude"]);
                if (lat == null || lon == null)
                    return Reply(c, null, "Parametri latitude e longitude obbligatori.", 422);
                var km = ParseDbl(c.Query["distance"]) ?? 5;
                return Reply(c, PlacesEvents(s, c, p => Km(lat.Value, lon.Value, p.lat, p.lon) <= km, p => Km(lat.Value, lon.Value, p.lat, p.lon)));
            }));

            app.MapGet("/api/v1/categories", Handle(s, false, (c, _) => Reply(c, s.Data["categories"])));

            app.MapGet("/api/v1/types", Handle(s, false, (c, _) =>
            {
                string kind = c.Query["type"];
                return kind == "poi" || kind == "event"
                    ? Reply(c, s.Data["types"][kind])
                    : Reply(c, null, "Il parametro type deve essere poi o event.", 422);
            }));
            #endregion

            #region Details
            app.MapGet("/api/v1/poi", Handle(s, false, (c, _) =>
            {
                var poi = Store.Find(s.Pois, ParseInt(c.Query["id"]) ?? 0);
                return poi == null ? NotFound(c) : Reply(c, PoiOut(s, poi, true, c.Query["adjacency"] == "true"));
            }));
            app.MapGet("/api/v1/event", Handle(s, false, (c, _) =>
            {
                var ev = Store.Find(s.Events, ParseInt(c.Query["id"]) ?? 0);
                return ev == null ? NotFound(c) : Reply(c, EventOut(s, ev));
            }));
            foreach (var (path, kind) in new[] { ("building", "buildings"), ("floor", "floors"), ("room", "rooms"), ("showcase", "showcases"), ("artefact", "cho") })
                app.MapGet("/api/v1/" + path, Handle(s, false, (c, _) =>
                    s.Parts.TryGetValue(kind, out var parts) && parts.TryGetValue(ParseInt(c.Query["id"]) ?? 0, out var part) ? Reply(c, part) : NotFound(c)));
            #endregion

            #region Users
            app.MapPost("/api/v1/user", Handle(s, false, (c, _) =>
            {
                string name = c.Field("name")?.Trim(), surname = c.Field("surname")?.Trim(), email = c.Field("email")?.Trim(), password = c.Field("password");
                string error =
                    new[] { name, surname, email, password }.Any(string.IsNullOrEmpty) ? "Tutti i campi sono obbligatori." :
                    !System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$") ? "L'indirizzo email non è valido." :
                    s.Users.Any(u => string.Equals(Str(u["email"]), email, StringComparison.OrdinalIgnoreCase)) ? "L'indirizzo email è già registrato." :
                    password.Length < 8 ? "La password deve contenere almeno 8 caratteri." :
                    password != c.Field("password_confirmation") ? "Le password non coincidono." : null;
                if (error != null)
                    return Reply(c, null, error, 422);
                var user = new JsonObject
                {
                    ["id"] = Store.NextId(s.Users), ["name"] = name, ["surname"] = surname, ["email"] = email, ["password"] = password, ["avatar"] = null,
                    ["preferences"] = new JsonObject { ["accessibility"] = 0, ["adults"] = 1, ["young_people"] = 0, ["child"] = 0, ["favourite_categories"] = new JsonArray(), ["favourite_transport"] = new JsonArray() }
                };
                s.Users.Add(user);
                return Reply(c, UserOut(s, user), "Registrazione completata: ora puoi accedere con la tua email.", 201);
            }));

            // No envelope: the app reads {token, user} from the whole body.
            app.MapPost("/api/auth/login", Handle(s, false, (c, _) =>
            {
                var user = s.Users.FirstOrDefault(u => string.Equals(Str(u["email"]), c.Field("login")?.Trim(), StringComparison.OrdinalIgnoreCase) && Str(u["password"]) == c.Field("password"));
                if (user == null)
                    return Bare(c, new JsonObject { ["message"] = "Email o password errati." }, 401);
                var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
                s.Tokens[token] = Int(user["id"]);
                return Bare(c, new JsonObject { ["token"] = token, ["token_type"] = "bearer", ["user"] = UserOut(s, user) });
            }));

            app.MapGet("/api/v1/logged/user/me", Handle(s, true, (c, u) => Reply(c, MeOut(s, u))));

            app.MapPut("/api/v1/logged/user/me", Handle(s, true, (c, u) =>
            {
                var j = c.Json;
                var name = Str(j?["name"])?.Trim();
                var counts = new[] { "adults", "young_people", "child", "accessibility" }.ToDictionary(k => k, k => j?[k] == null ? 0 : Int(j[k]));
                if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(Str(j["surname"])))
                    return Reply(c, null, "Nome e cognome sono obbligatori.", 422);
                if (counts.Values.Any(v => v < 0))
                    return Reply(c, null, "I valori dei viaggiatori non possono essere negativi.", 422);
                u["name"] = name;
                u["surname"] = Str(j["surname"]).Trim();
                var p = u["preferences"].AsObject();
                foreach (var (k, v) in counts)
                    p[k] = v;
                // Only ids the lists know are kept.
                p["favourite_categories"] = Ints((j["favourite_categories"] as JsonArray ?? new JsonArray()).Select(Int).Where(i => s.Category(i) != null).Distinct());
                p["favourite_transport"] = Ints((j["favourite_transport"] as JsonArray ?? new JsonArray()).Select(Int).Where(i => Store.Find((JsonArray)s.Data["transport_means"], i) != null).Distinct());
                return Reply(c, MeOut(s, u), "Profilo aggiornato.");
            }));

            app.MapPost("/api/v1/logged/user/avatar", Handle(s, true, (c, u) =>
            {
                var file = c.Req.HasFormContentType ? c.Form.Files["image_profile"] : null;
                if (file == null || file.Length == 0)
                    return Reply(c, null, "Nessuna immagine ricevuta (campo image_profile).", 422);
                using var ms = new MemoryStream();
                file.CopyTo(ms);
                var name = Int(u["id"]) + "-" + (s.Avatars.Count + 1) + Path.GetExtension(file.FileName ?? ".jpeg");
                s.Avatars[name] = ms.ToArray();
                u["avatar"] = new JsonObject { ["path"] = "/storage/avatars/" + name };
                return Reply(c, MeOut(s, u), "Immagine del profilo aggiornata.");
            }));
            #endregion

            #region Reviews
            app.MapGet("/api/v1/reviews", Handle(s, false, (c, _) =>
            {
                var id = ParseInt(c.Query["id"]);
                string type = c.Query["type"];
                if (id == null || !ReviewTypes.Contains(type))
                    return Reply(c, null, "Parametri id e type (poi, event, itinerary) obbligatori.", 422);
                var all = s.Reviews.Where(r => Str(r["type"]) == type && Int(r["object_id"]) == id)
                    .OrderByDescending(r => Str(r["created_at"])).ThenByDescending(r => Int(r["id"])).ToList();
                var last = Math.Max(1, (all.Count + ReviewsPerPage - 1) / ReviewsPerPage);
                var page = Math.Clamp(ParseInt(c.Query["page"]) ?? 1, 1, last);
                string Url(int p) => p < 1 || p > last ? null : c.BaseUrl + "/api/v1/reviews?id=" + id + "&type=" + type + "&page=" + p;
                return Reply(c, new JsonObject
                {
                    ["current_page"] = page, ["last_page"] = last, ["per_page"] = ReviewsPerPage, ["total"] = all.Count,
                    ["data"] = new JsonArray(all.Skip((page - 1) * ReviewsPerPage).Take(ReviewsPerPage).Select(r => (JsonNode)ReviewOut(s, r)).ToArray()),
                    ["next_page_url"] = Url(page + 1),
                    ["prev_page_url"] = Url(page - 1)
                });
            }));

            app.MapGet("/api/v1/logged/review/my", Handle(s, true, (c, u) =>
            {
                var mine = s.Reviews.FirstOrDefault(r => Int(r["user_id"]) == Int(u["id"]) && Str(r["type"]) == c.Query["type"] && Int(r["object_id"]) == (ParseInt(c.Query["id"]) ?? 0));
                return Reply(c, mine == null ? null : ReviewOut(s, mine), mine == null ? "Nessuna recensione." : "OK");
            }));

            app.MapPost("/api/v1/logged/review", Handle(s, true, (c, u) =>
            {
                var id = ParseInt(c.Field("id")) ?? 0;
                var type = c.Field("type");
                var feedback = ParseInt(c.Field("feedback")) ?? 0;
                var target = type == "poi" ? Store.Find(s.Pois, id) : type == "event" ? Store.Find(s.Events, id) : type == "itinerary" ? Store.Find(s.Itineraries, id) : null;
                if (target == null)
                    return Reply(c, null, "Elemento da recensire non trovato.", 404);
                if (feedback < 1 || feedback > 5)
                    return Reply(c, null, "La valutazione deve essere compresa tra 1 e 5.", 422);
                if (s.Reviews.Any(r => Int(r["user_id"]) == Int(u["id"]) && Str(r["type"]) == type && Int(r["object_id"]) == id))
                    return Reply(c, null, "Hai già recensito questo elemento: puoi modificare la tua recensione.", 422);
                var review = new JsonObject
                {
                    ["id"] = Store.NextId(s.Reviews), ["user_id"] = u["id"].DeepClone(), ["type"] = type, ["object_id"] = id,
                    ["feedback"] = feedback, ["content"] = c.Field("content") ?? "", ["created_at"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture)
                };
                s.Reviews.Add(review);
                return Reply(c, ReviewOut(s, review), "Recensione pubblicata.", 201);
            }));

            app.MapPut("/api/v1/logged/review", Handle(s, true, (c, u) =>
            {
                var review = Store.Find(s.Reviews, ParseInt(c.Field("id")) ?? 0);
                var feedback = ParseInt(c.Field("feedback")) ?? 0;
                if (review == null || Int(review["user_id"]) != Int(u["id"]))
                    return Reply(c, null, "Recensione non trovata.", 404);
                if (feedback < 1 || feedback > 5)
                    return Reply(c, null, "La valutazione deve essere compresa tra 1 e 5.", 422);
                review["feedback"] = feedback;
                review["content"] = c.Field("content") ?? "";
                review["updated_at"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
                return Reply(c, ReviewOut(s, review), "Recensione aggiornata.");
            }));
            #endregion

            #region Itineraries, bag and tour plans
            app.MapPost("/api/v1/logged/itinerary", Handle(s, true, (c, u) => SaveItinerary(s, c, u)));

            app.MapGet("/api/v1/itinerary", Handle(s, false, (c, _) =>
            {
                var it = Store.Find(s.Itineraries, ParseInt(c.Query["id"]) ?? 0);
                return it == null ? NotFound(c) : Reply(c, ItineraryOut(s, it));
            }));

            app.MapGet("/api/v1/logged/itineraries", Handle(s, true, (c, u) =>
                Reply(c, new JsonArray(Own(s.Itineraries, u).Select(it => (JsonNode)ItineraryOut(s, it)).ToArray()))));

            app.MapDelete("/api/v1/logged/itinerary/{id}", Handle(s, true, (c, u) =>
            {
                var it = Own(s.Itineraries, u).FirstOrDefault(i => Int(i["id"]) == (ParseInt((string)c.Req.RouteValues["id"]) ?? 0));
                if (it == null)
                    return NotFound(c);
                s.Itineraries.Remove(it);
                foreach (var b in s.BagItems.Where(b => Int(b["itinerary_id"]) == Int(it["id"])).ToList())
                    s.BagItems.Remove(b);
                foreach (var r in s.Reviews.Where(r => Str(r["type"]) == "itinerary" && Int(r["object_id"]) == Int(it["id"])).ToList())
                    s.Reviews.Remove(r);
                return Reply(c, null, "Itinerario eliminato.");
            }));

            app.MapGet("/api/v1/logged/bag/me", Handle(s, true, (c, u) =>
                Reply(c, new JsonArray(Own(s.BagItems, u).Select(b => (JsonNode)BagOut(s, b)).ToArray()))));

            app.MapDelete("/api/v1/logged/itinerarybag/{id}", Handle(s, true, (c, u) =>
            {
                var item = Own(s.BagItems, u).FirstOrDefault(b => Int(b["id"]) == (ParseInt((string)c.Req.RouteValues["id"]) ?? 0));
                if (item == null)
                    return NotFound(c);
                s.BagItems.Remove(item);
                var plan = Store.Find(s.Tourplans, Int(item["tour_plan_id"]));
                if (plan != null)
                    s.Tourplans.Remove(plan);
                return Reply(c, null, "Elemento eliminato dalla valigia.");
            }));

            app.MapPut("/api/v1/logged/itinerarybag/status", Handle(s, true, (c, u) =>
            {
                var item = Own(s.BagItems, u).FirstOrDefault(b => Int(b["id"]) == (ParseInt(c.Query["id"]) ?? 0));
                var status = ParseInt(c.Field("activation_status"));
                if (item == null)
                    return NotFound(c);
                if (status != 0 && status != 1)
                    return Reply(c, null, "activation_status deve essere 0 o 1.", 422);
                item["activation_status"] = status;
                return Reply(c, BagOut(s, item), status == 1 ? "Itinerario attivato." : "Itinerario disattivato.");
            }));

            app.MapPut("/api/v1/logged/itinerarybag/log", Handle(s, true, (c, u) =>
            {
                var item = Own(s.BagItems, u).FirstOrDefault(b => Int(b["id"]) == (ParseInt(c.Query["id"]) ?? 0));
                var log = c.Field("log");
                if (item == null)
                    return NotFound(c);
                try
                {
                    if (JsonNode.Parse(log ?? "") is not JsonObject)
                        throw new JsonException();
                }
                catch (JsonException)
                {
                    return Reply(c, null, "Log non valido.", 422);
                }
                item["log"] = log;
                return Reply(c, BagOut(s, item), "Log aggiornato.");
            }));

            app.MapPost("/api/v1/logged/tourplan", Handle(s, true, (c, u) =>
            {
                var name = c.Field("name")?.Trim();
                var start = long.TryParse(c.Field("date_start"), out var a) ? a : (long?)null;
                var end = long.TryParse(c.Field("date_end"), out var b) ? b : (long?)null;
                JsonNode plan = null;
                try { plan = JsonNode.Parse(c.Field("data") ?? ""); } catch (JsonException) { }
                if (string.IsNullOrEmpty(name))
                    return Reply(c, null, "Il nome del tour è obbligatorio.", 422);
                if (start == null || end == null || end < start)
                    return Reply(c, null, "Date del tour non valide.", 422);
                if (plan is not JsonObject)
                    return Reply(c, null, "Piano del tour non valido.", 422);
                var tour = new JsonObject { ["id"] = Store.NextId(s.Tourplans), ["user_id"] = u["id"].DeepClone(), ["name"] = name, ["date_start"] = start, ["date_end"] = end, ["data"] = c.Field("data") };
                s.Tourplans.Add(tour);
                s.BagItems.Add(new JsonObject { ["id"] = Store.NextId(s.BagItems), ["user_id"] = u["id"].DeepClone(), ["name"] = name, ["tour_plan_id"] = tour["id"].DeepClone(), ["activation_status"] = 0, ["log"] = null });
                return Reply(c, TourplanOut(tour), "Tour salvato nella valigia.", 201);
            }));

            app.MapGet("/api/v1/logged/tourplan", Handle(s, true, (c, u) =>
            {
                var tour = Own(s.Tourplans, u).FirstOrDefault(t => Int(t["id"]) == (ParseInt(c.Query["id"]) ?? 0));
                return tour == null ? NotFound(c) : Reply(c, TourplanOut(tour));
            }));
            #endregion

            #region Usage log
            app.MapPost("/api/v1/log", Handle(s, false, (c, _) =>
            {
                JsonNode content = null;
                try { content = JsonNode.Parse(c.Field("content") ?? ""); } catch (JsonException) { }
                if (content is not JsonObject)
                    return Reply(c, null, "Contenuto del log non valido.", 422);
                var entry = new JsonObject
                {
                    ["id"] = Store.NextId(s.Logs), ["source"] = c.Field("source"), ["id_user"] = ParseInt(c.Field("id_user")), ["id_device"] = c.Field("id_device"),
                    ["content"] = content, ["received_at"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture)
                };
                s.Logs.Add(entry);
                // The back office's view of what arrived, on the server's terminal.
                Console.WriteLine("[server] usage log " + entry["id"] + " (user " + (entry["id_user"]?.ToString() ?? "-") + "): "
                    + string.Join(", ", (content["actions"] as JsonArray ?? new JsonArray()).Select(a => a?["type"] + " " + a?["id_object"] + " " + a?["operation"])));
                return Reply(c, new JsonObject { ["id"] = entry["id"].DeepClone(), ["actions"] = (content["actions"] as JsonArray)?.Count ?? 0 }, "Log registrato.", 201);
            }));
            #endregion
        }

        #region Helpers
        private static IResult NotFound(Call c) => Reply(c, null, "Elemento non trovato.", 404);

        private static IEnumerable<JsonObject> Own(JsonArray a, JsonNode user) => a.Where(n => Int(n["user_id"]) == Int(user["id"])).Select(n => n.AsObject());

        /// <summary>
        /// The filter the app appends to a map query: poi_types, event_types and categories (ids,
        /// comma-separated or repeated; with any type asked, only places and events of the types
        /// asked), date_start/date_end (events overlapping the period) and, for the radius query,
        /// distance in km. Items sorted by <paramref name="distance"/> when given, which
        /// then also goes into each item.
        /// </summary>
        private static JsonObject PlacesEvents(Store s, Call c, Func<(double lat, double lon), bool> where, Func<(double lat, double lon), double> distance)
        {
            HashSet<int> Ids(string key) => c.Query[key].Concat(c.Query[key + "[]"])
                .SelectMany(v => v.Split(',', StringSplitOptions.RemoveEmptyEntries)).Select(ParseInt).Where(i => i != null).Select(i => i.Value).ToHashSet();
            var types = Ids("poi_types").Concat(Ids("event_types")).ToHashSet();
            var categories = Ids("categories");
            var from = ParseDate(c.Query["date_start"]);
            var to = ParseDate(c.Query["date_end"]);
            if (to?.TimeOfDay == TimeSpan.Zero)
                to = to.Value.AddDays(1);
            bool Keep(JsonObject o) =>
                where(Position(o)) &&
                (types.Count == 0 || types.Contains(Int(o["type"]["id"]))) &&
                (categories.Count == 0 || o["categories"].AsArray().Any(k => categories.Contains(Int(k["id"]))));
            JsonArray List(IEnumerable<JsonObject> items)
            {
                var kept = items.Where(Keep).ToList();
                if (distance != null)
                {
                    kept = kept.OrderBy(o => distance(Position(o))).ToList();
                    kept.ForEach(o => o["distance"] = Math.Round(distance(Position(o)), 2));
                }
                return new JsonArray(kept.ToArray());
            }
            return new JsonObject
            {
                ["pois"] = List(s.Pois.Select(p => PoiOut(s, p))),
                ["events"] = List(s.Events.Where(e => (from == null || ParseDate(Str(e["date_end"])) >= from) && (to == null || ParseDate(Str(e["date_start"])) < to)).Select(e => EventOut(s, e)))
            };
        }

        private static JsonObject ReviewOut(Store s, JsonNode r)
        {
            var content = Str(r["content"]) ?? "";
            var user = Store.Find(s.Users, Int(r["user_id"]));
            return new JsonObject
            {
                ["id"] = r["id"].DeepClone(), ["type"] = r["type"].DeepClone(), ["object_id"] = r["object_id"].DeepClone(),
                ["feedback"] = r["feedback"].DeepClone(), ["content"] = content,
                ["short_content"] = content.Length > 60 ? content.Substring(0, 60).TrimEnd() + "..." : content,
                ["created_at"] = r["created_at"]?.DeepClone(), ["updated_at"] = r["updated_at"]?.DeepClone(),
                ["user"] = user == null ? null : new JsonObject { ["id"] = user["id"].DeepClone(), ["name"] = user["name"].DeepClone(), ["surname"] = user["surname"].DeepClone(), ["avatar"] = user["avatar"]?.DeepClone() }
            };
        }

        /// <summary>
        /// Saves the itinerary the app sends as form field data: alias, check_in/check_out
        /// ("yyyy-M-d"), days, steps {id, type poi/event, dayNumber, sequence}; puts it in the bag.
        /// </summary>
        private static IResult SaveItinerary(Store s, Call c, JsonObject u)
        {
            JsonNode d = null;
            try { d = JsonNode.Parse(c.Field("data") ?? ""); } catch (JsonException) { }
            if (d is not JsonObject)
                return Reply(c, null, "Dati dell'itinerario non validi.", 422);
            var alias = Str(d["alias"])?.Trim();
            var from = ParseDate(Str(d["check_in"]));
            var to = ParseDate(Str(d["check_out"]));
            if (string.IsNullOrEmpty(alias))
                return Reply(c, null, "Il nome dell'itinerario è obbligatorio.", 422);
            if (from == null || to == null || to < from)
                return Reply(c, null, "Date dell'itinerario non valide.", 422);
            var days = d["days"] == null || Int(d["days"]) <= 0 ? (to.Value - from.Value).Days + 1 : Int(d["days"]);
            var steps = new JsonArray();
            foreach (var st in d["steps"] as JsonArray ?? new JsonArray())
            {
                var type = Str(st["type"])?.ToLowerInvariant();
                var id = Int(st["id"]);
                var day = st["dayNumber"] != null && Int(st["dayNumber"]) > 0 ? Int(st["dayNumber"]) : Int(st["day_number"]);
                if ((type == "poi" ? Store.Find(s.Pois, id) : type == "event" ? Store.Find(s.Events, id) : null) == null || day < 1 || day > days)
                    return Reply(c, null, "Tappa non valida: " + type + " " + id + ", giorno " + day + ".", 422);
                steps.Add(new JsonObject { ["id"] = id, ["type"] = type, ["day_number"] = day, ["sequence"] = Int(st["sequence"]) });
            }
            var it = new JsonObject
            {
                ["id"] = Store.NextId(s.Itineraries), ["user_id"] = u["id"].DeepClone(), ["alias"] = alias,
                ["check_in"] = from.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), ["check_out"] = to.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ["accessibility"] = d["accessibility"] == null ? 0 : Int(d["accessibility"]), ["visibility"] = d["visibility"] == null ? 1 : Int(d["visibility"]),
                ["days"] = days, ["steps"] = steps
            };
            s.Itineraries.Add(it);
            s.BagItems.Add(new JsonObject { ["id"] = Store.NextId(s.BagItems), ["user_id"] = u["id"].DeepClone(), ["name"] = alias, ["itinerary_id"] = it["id"].DeepClone(), ["activation_status"] = 0, ["log"] = null });
            return Reply(c, ItineraryOut(s, it), "Itinerario salvato nella valigia.", 201);
        }

        /// <summary>An itinerary with its dates as check_in/check_out and checkin/checkout, steps with their POI or event.</summary>
        private static JsonObject ItineraryOut(Store s, JsonObject it)
        {
            var o = it.DeepClone().AsObject();
            o.Remove("user_id");
            o["checkin"] = o["check_in"].DeepClone();
            o["checkout"] = o["check_out"].DeepClone();
            foreach (var st in o["steps"].AsArray())
            {
                var id = Int(st["id"]);
                st["poi"] = Str(st["type"]) == "poi" ? PoiOut(s, Store.Find(s.Pois, id)) : null;
                st["event"] = Str(st["type"]) == "event" ? EventOut(s, Store.Find(s.Events, id)) : null;
            }
            Rate(s, o, "itinerary", Int(o["id"]));
            return o;
        }

        /// <summary>
        /// A bag item: its itinerary or tour plan with their periods, and the log of visited
        /// steps JSON-encoded once more, as the app decodes it twice.
        /// </summary>
        private static JsonObject BagOut(Store s, JsonObject b)
        {
            var it = Store.Find(s.Itineraries, Int(b["itinerary_id"]));
            var tour = Store.Find(s.Tourplans, Int(b["tour_plan_id"]));
            var log = Str(b["log"]);
            return new JsonObject
            {
                ["id"] = b["id"].DeepClone(), ["name"] = b["name"].DeepClone(), ["activation_status"] = b["activation_status"].DeepClone(),
                ["log"] = log == null ? null : JsonSerializer.Serialize(log, JsonOut),
                ["itinerary"] = it == null ? null : new JsonObject
                {
                    ["id"] = it["id"].DeepClone(), ["alias"] = it["alias"].DeepClone(), ["check_in"] = it["check_in"].DeepClone(), ["check_out"] = it["check_out"].DeepClone(), ["days"] = it["days"].DeepClone()
                },
                ["tour_plan"] = tour == null ? null : TourplanOut(tour, false)
            };
        }

        /// <summary>The period as the app sent it: seconds since 1970 on its own clock.</summary>
        private static JsonObject TourplanOut(JsonObject t, bool data = true) => new JsonObject
        {
            ["id"] = t["id"].DeepClone(), ["name"] = t["name"].DeepClone(),
            ["date_start"] = t["date_start"].DeepClone(), ["date_end"] = t["date_end"].DeepClone(),
            ["data"] = data ? t["data"].DeepClone() : null
        };
        #endregion
    }
}
