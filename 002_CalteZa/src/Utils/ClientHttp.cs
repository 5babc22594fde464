/*
 * Wraps HTTP calls to JSON endpoints for one element type T. Each method builds its own
 * HttpClient, sends a GET, POST, PUT or DELETE, and turns the reply into T, List<T>, a bool or a
 * string. Several readers expect an envelope with status_code, message and results, and raise an
 * exception when status_code is the string 500; the Nominatim, login, graph and RS readers
 * deserialize the whole body instead. Most methods catch every exception, write it to the console
 * and return null or default(T), so callers must test for those values. putData, postData,
 * postRegistration and postLog have no catch and let failures reach the caller.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Text;
using CalteZa.Models;
using System.Net;

namespace CalteZa.Utils
{
    /// <summary>
    /// T is the shape each reply, or each element of a list reply, is deserialized into. No
    /// HttpClient is kept between calls, so one instance can serve any number of requests.
    /// </summary>
    public class ClientHttp<T>
    {
        private string url;
        /// <summary>
        /// Holds the list from the last successful getResults or getNominatim call; a failed call
        /// leaves the earlier value in place.
        /// </summary>
        public List<T> results { get; set; }


        public ClientHttp() { }
        public ClientHttp(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Returns the array stored under the key named by content, so the same method serves
        /// envelopes whose list sits under different keys. A missing status_code, message or
        /// content key gives a null token, the following ToString throws, and the catch turns that
        /// into a null result. The same happens for a timeout after 10 seconds or a non-success
        /// HTTP status, which GetStringAsync reports by throwing.
        /// </summary>
        public async Task<List<T>> getResults(string url, string content)
        {
            try
            {
                using HttpClient client = new HttpClient { Timeout = System.TimeSpan.FromSeconds(10) };
                var response = await client.GetStringAsync(url);
                JToken jObject = JObject.Parse(response);
                var statusCode = jObject["status_code"].ToString();
                var message = jObject["message"].ToString();

                // Only the exact string 500 counts as failure here; any other code in the body,
                // such as 404, goes on to read the list.
                if (statusCode.Equals("500"))
                    throw new System.Exception(message);

                var jsonResults = jObject[content].ToString();
                results = JsonConvert.DeserializeObject<List<T>>(jsonResults);

                return results;
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("ERRORE RISPOSTA" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Expects the body itself to be a JSON array with no envelope and maps it straight to
        /// List&lt;T&gt;; an object body fails to deserialize and yields null.
        /// </summary>
        public async Task<List<T>> getNominatim(string url)
        {
            try
            {
                string json;
                using HttpClient client = new HttpClient { Timeout = System.TimeSpan.FromSeconds(10) };
                json = await client.GetStringAsync(url);
                results = JsonConvert.DeserializeObject<List<T>>(json);
                return results;
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("ERRORE RISPOSTA" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Same as getNominatim but for a body holding a single object; failures give default(T),
        /// which is null for reference types.
        /// </summary>
        public async Task<T> getNominatimValue(string url)
        {
            try
            {
                string json;
                using HttpClient client = new HttpClient { Timeout = System.TimeSpan.FromSeconds(10) };
                json = await client.GetStringAsync(url);
                return JsonConvert.DeserializeObject<T>(json);

            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("ERRORE RISPOSTA" + e.Message);
                return default(T);
            }
        }

        /// <summary>
        /// Unwraps the results field of the envelope into one T. The body must be a JSON object,
        /// since JObject.Parse rejects an array, and any throw along the way ends in default(T).
        /// </summary>
        public async Task<T> getResult(string url)
        {
            try
            {
                using HttpClient client = new HttpClient { Timeout = System.TimeSpan.FromSeconds(10) };
                var response = await client.GetStringAsync(url);
                JObject jObject = JObject.Parse(response);
                var statusCode = jObject["status_code"].ToString();
                var message = jObject["message"].ToString();
                if (statusCode.Equals("500"))
                    throw new System.Exception(message);
                return JsonConvert.DeserializeObject<T>(jObject["results"].ToString());
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
                return default(T);
            }
        }

        /// <summary>
        /// Treats a missing or null status_code as 200, so only an explicit other number fails. The
        /// whole object, envelope fields included, is then deserialized into T. No timeout is set
        /// here, so HttpClient's default of 100 seconds applies.
        /// </summary>
        public async Task<T> getRSResult(string url)
        {
            try
            {
                string json;
                using HttpClient client = new HttpClient();
                json = await client.GetStringAsync(url);
                JToken jObject = JObject.Parse(json);
                if ((jObject.Value<int?>("status_code") ?? 200) != 200)
                    throw new System.Exception(jObject["message"].ToString());
                return JsonConvert.DeserializeObject<T>(jObject.ToString());
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
                return default(T);
            }
        }

        /// <summary>
        /// Token variant of getResult: a non-null token is sent in the Authorization header, and
        /// the raw body is echoed to the console before the 500 check. Errors are logged together
        /// with the URL and end in default(T).
        /// </summary>
        public async Task<T> getResult(string url, string token)
        {
            try
            {
                string json;
                using HttpClient client = new HttpClient();
                client.Timeout = System.TimeSpan.FromSeconds(10);
                if (token != null)
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("authorization", "Bearer " + token );
                json = await client.GetStringAsync(url);
                JToken jObject = JObject.Parse(json);
                var statusCode = jObject["status_code"].ToString();
                var message = jObject["message"].ToString();
                System.Console.WriteLine(json);
                if (statusCode.Equals("500"))
                    throw new System.Exception(message);

                return JsonConvert.DeserializeObject<T>(jObject["results"].ToString());
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(url + "message:" + e.Message);
                return default(T);
            }
        }

        /// <summary>
        /// Posts a multipart form and unwraps results. Failure is judged by the HTTP status 500
        /// rather than by status_code in the body; other error statuses still reach the results
        /// step, which throws and returns default(T) if that key is absent.
        /// </summary>
        public async Task<T> updateImage(string url, MultipartFormDataContent form, string token)
        {
            try
            {
                using HttpClient client = new HttpClient();
                client.Timeout = System.TimeSpan.FromSeconds(10);
                if (token != null)
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("authorization", "Bearer " + token);
                var result = await client.PostAsync(url, form);

                JObject jObject = JObject.Parse(await result.Content.ReadAsStringAsync());

                var message = jObject["message"].ToString();
                if (result.StatusCode == HttpStatusCode.InternalServerError)
                    throw new System.Exception(message);
                return JsonConvert.DeserializeObject<T>(jObject["results"].ToString());
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("UPDATE IMAGE ERROR: " + e.Message);
                return default(T);
            }
            
        }

        /// <summary>
        /// Sends the form with PUT and only logs the reply; the returned value is always
        /// default(T), whatever the server answers. Timeouts and network errors propagate to the
        /// caller.
        /// </summary>
        public async Task<T> putData(string url, FormUrlEncodedContent param, string token)
        {
            using HttpClient client = new HttpClient();
            client.Timeout = System.TimeSpan.FromSeconds(10);
            if (token != null)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("authorization", "Bearer " + token);
            var response = await client.PutAsync(url, param);
            string result = await response.Content.ReadAsStringAsync();
            System.Console.WriteLine(result);
            return default(T);
        }

        /// <summary>
        /// Serializes the dictionary as a JSON body and PUTs it. A 401 or 500 status becomes an
        /// exception that the catch swallows, so the caller gets default(T) for those exactly as
        /// for any other failure.
        /// </summary>
        public async Task<T> updateData(string url, Dictionary<object,object> param, string token)
        {
            try
            {
                using HttpClient client = new HttpClient();
                client.Timeout = System.TimeSpan.FromSeconds(10);
                if (token != null)
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("authorization", "Bearer " + token);
                var content = new StringContent(JsonConvert.SerializeObject(param), Encoding.UTF8, "application/json");
                // ConfigureAwait(false) lets the rest of the method resume off the caller's
                // context, so nothing after this line should touch UI elements.
                var response = await client.PutAsync(url, content).ConfigureAwait(continueOnCapturedContext: false);
                JObject jObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                var statusCode = jObject["status_code"].ToString();
                var message = jObject["message"].ToString();
                System.Console.WriteLine("UPDATE USER MESSAGE: "+message);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new System.Exception("Unauthorized");

                if (response.StatusCode == HttpStatusCode.InternalServerError)
                    throw new System.Exception(message);
                return JsonConvert.DeserializeObject<T>(jObject["results"].ToString());
            }
            catch (System.Exception)
            {
                return default(T);
            }

        }

        /// <summary>
        /// Uses a longer 30 second timeout. The body is parsed only to prove it is a JSON object;
        /// the raw text, not the parsed tree, is kept in Tourplan.data. Invalid JSON or a failed
        /// request returns null.
        /// </summary>
        public async Task<Tourplan> CreateTourPlanSolution(string url)
        {
            try
            {
                string json;
                using HttpClient client = new HttpClient { Timeout = System.TimeSpan.FromSeconds(30) };
                json = await client.GetStringAsync(url);
                JObject.Parse(json);
                return new Tourplan() { data = json };
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("ERRORE RISPOSTA" + e.Message);
                return null;
            }
        }

        public async Task<bool> delete(string url, string token)
        {
            try
            {
                using HttpClient client = new HttpClient();
                if (token != null)
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("authorization", "Bearer " + token);

                client.Timeout = System.TimeSpan.FromSeconds(10);
                var response = await client.DeleteAsync(url);
                System.Console.WriteLine(response.ToString());
                // Only status 200 counts as deleted; any other success code such as 204 returns
                // false, as do exceptions.
                if (response.StatusCode == HttpStatusCode.OK)
                    return true;
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// List form of the token reader: unwraps results into List&lt;T&gt;, logs the raw body,
        /// and returns null on any failure.
        /// </summary>
        public async Task<List<T>> getResultList(string url, string token)
        {
            try
            {
                using HttpClient client = new HttpClient();
                client.Timeout = System.TimeSpan.FromSeconds(10);
                if (token != null)
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("authorization", "Bearer " + token);
                string json = await client.GetStringAsync(url);
                JToken jObject = JObject.Parse(json);
                System.Console.WriteLine(json);
                var statusCode = jObject["status_code"].ToString();
                var message = jObject["message"].ToString();
                if (statusCode.Equals("500"))
                    throw new System.Exception(message);
                return JsonConvert.DeserializeObject<List<T>>(jObject["results"].ToString());
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
                return null;
            }

        }

        /// <summary>
        /// Maps the whole reply object to T without checking any status, so an error reply still
        /// deserializes into T with whatever fields match. Parsing through JObject first makes a
        /// non-object body throw and give default(T).
        /// </summary>
        public async Task<T> postResultLogin(string url, FormUrlEncodedContent param)
        {
            try
            {
                using HttpClient client = new HttpClient { Timeout = System.TimeSpan.FromSeconds(10) };
                var response = await client.PostAsync(url, param);
                string result = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(JObject.Parse(result).ToString());
            }
            catch (System.Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Posts form data with an optional token and logs the reply; request failures propagate to
        /// the caller.
        /// </summary>
        public async Task<T> postData(string url, string token, FormUrlEncodedContent data)
        {
            using HttpClient client = new HttpClient();
            client.Timeout = System.TimeSpan.FromSeconds(10);
            if(token!=null)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("authorization", "Bearer " + token);
            var response = await client.PostAsync(url, data);
            string result = await response.Content.ReadAsStringAsync();
            System.Console.WriteLine(result);
            // A bool answer says whether the server took the data.
            return response.IsSuccessStatusCode && typeof(T) == typeof(bool) ? (T)(object)true : default(T);
        }

        /// <summary>
        /// Allows 50 seconds and returns the message field of the reply; a non-JSON body or a
        /// missing message throws to the caller.
        /// </summary>
        public async Task<string> postRegistration(string url, FormUrlEncodedContent data)
        {
            using HttpClient client = new HttpClient { Timeout = System.TimeSpan.FromSeconds(50) };
            var response = await client.PostAsync(url, data);
            string result = await response.Content.ReadAsStringAsync();
            JObject jObject = JObject.Parse(result);
            var statusCode = jObject["status_code"].ToString();
            return jObject["message"].ToString();
        }

        /// <summary>
        /// Serializes the graph to JSON, posts it, and maps the whole reply object to T; any
        /// failure is logged and gives default(T).
        /// </summary>
        public async Task<T> orientedGraph(string url, RGraph graph)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(graph), Encoding.UTF8,
                    "application/json");
                using HttpClient client = new HttpClient();
                client.Timeout = System.TimeSpan.FromSeconds(10);
                var response =
                    await client.PostAsync(url, content).ConfigureAwait(continueOnCapturedContext: false);
                return JsonConvert.DeserializeObject<T>(JObject.Parse(response.Content.ReadAsStringAsync().Result).ToString());
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("Oriented graph exception: "+e.Message);
                return default(T);
            }
        }

        /// <summary>
        /// Sends a log entry as form fields: the full action serialized to JSON under content, the
        /// user id under id_user when a user is attached (null otherwise), and source fixed to
        /// mobile_app. Returns the server's message; failures throw to the caller.
        /// </summary>
        public async Task<string> postLog(string url, LogUserAction logUserAction)
        {
            var content = JsonConvert.SerializeObject(logUserAction);
            string user_id = null;
            if (logUserAction.user != null)
            {
                user_id = logUserAction.user.id.ToString();
            }

            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                {"source", "mobile_app"},
                {"content", content},
                {"id_user", user_id},
                {"id_device", logUserAction.id_device}
            });

            using HttpClient client = new HttpClient{Timeout = System.TimeSpan.FromSeconds(10)};
            HttpResponseMessage response = await client.PostAsync(url, form);
            string result = await response.Content.ReadAsStringAsync();
            var jsonResult = JObject.Parse(result);
            var statusCode = jsonResult["status_code"].ToString();
            return jsonResult["message"].ToString();
        }

    }
}
