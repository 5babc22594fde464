// Stand-in for the Firebase Realtime Database client, over the database's REST form: a node is read
// with GET {base}/{path}.json (an object of child key to value) and written with PUT; the live
// stream (AsObservable) polls the node and reports each child that appeared or changed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class FirebaseClient
    {
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public FirebaseClient(string baseUrl) => BaseUrl = baseUrl.TrimEnd('/');

        public string BaseUrl { get; }

        public ChildQuery Child(string resourceName) => new ChildQuery(this, resourceName);
    }

    public class FirebaseObject<T>
    {
        public FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }

        public T Object { get; }
    }

    public class FirebaseEvent<T> : FirebaseObject<T>
    {
        public FirebaseEvent(string key, T obj) : base(key, obj)
        {
        }
    }
}

namespace Firebase.Database.Query
{
    public class ChildQuery
    {
        /// <summary>How often the live stream reads the node again.</summary>
        static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

        readonly FirebaseClient _client;
        readonly string _path;

        internal ChildQuery(FirebaseClient client, string path)
        {
            _client = client;
            _path = path;
        }

        string Url => _client.BaseUrl + "/" + _path + ".json";

        public ChildQuery Child(string resourceName) => new ChildQuery(_client, _path + "/" + resourceName);

        public async Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>() =>
            (await ReadChildren()).Select(c => new FirebaseObject<T>(c.Key, c.Value.ToObject<T>())).ToList();

        public async Task PutAsync<T>(T obj)
        {
            var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
            (await FirebaseClient.Http.PutAsync(Url, content)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Polls the node once a second, where the real client keeps one streaming connection open;
        /// a child that is deleted is never reported here, while the real client sends a delete
        /// event for it.
        /// </summary>
        public IObservable<FirebaseEvent<T>> AsObservable<T>() =>
            Observable.Create<FirebaseEvent<T>>(async (observer, cancel) =>
            {
                var seen = new Dictionary<string, string>();
                while (!cancel.IsCancellationRequested)
                {
                    try
                    {
                        foreach (var child in await ReadChildren())
                        {
                            string json = child.Value.ToString(Formatting.None);
                            if (seen.TryGetValue(child.Key, out var last) && last == json)
                                continue;
                            seen[child.Key] = json;
                            observer.OnNext(new FirebaseEvent<T>(child.Key, child.Value.ToObject<T>()));
                        }
                    }
                    catch (Exception e) when (e is HttpRequestException || (e is TaskCanceledException && !cancel.IsCancellationRequested))
                    {
                        // the node could not be read this time: it is read again at the next poll
                    }
                    try
                    {
                        await Task.Delay(PollInterval, cancel);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            });

        async Task<IEnumerable<KeyValuePair<string, JToken>>> ReadChildren()
        {
            var response = await FirebaseClient.Http.GetAsync(Url);
            response.EnsureSuccessStatusCode();
            var node = JToken.Parse(await response.Content.ReadAsStringAsync());
            return node is JObject children ? children.Properties().Select(p => new KeyValuePair<string, JToken>(p.Name, p.Value)).ToList()
                                            : Enumerable.Empty<KeyValuePair<string, JToken>>();
        }
    }
}
