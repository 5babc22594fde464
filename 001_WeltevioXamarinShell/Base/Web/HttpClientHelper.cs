using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Weltevio.Xamarin.Base.Common;
using Xamarin.Essentials;

namespace Weltevio.Xamarin.Base.Web
{
    /// <summary>
    /// The service protocol: POST {ServerAddress}/{operationName} with the request as JSON; the
    /// answer is the JSON of the response type. A failed status gives null; no network, or no
    /// answer at all, throws.
    /// </summary>
    public static class HttpClientHelper
    {
        #region Fields

        private static readonly HttpClient _httpClient = new HttpClient();

        #endregion

        #region Properties

        /// <summary>
        /// The server's base address, set by the platform project at start.
        /// </summary>
        public static string ServerAddress { get; set; } = "http://127.0.0.1:5080";

        #endregion

        #region Methods

        /// <summary>
        /// Sends the signed-in user's credential as a Basic authorization header.
        /// </summary>
        public static Task<TResp> CallRest<TReq, TResp>(string operationName, TReq request, DateFormatHandling dateFormatHandling) =>
            Send<TReq, TResp>(operationName, request, new JsonSerializerSettings { DateFormatHandling = dateFormatHandling }, Global.Credential);

        public static Task<TResp> CallRest_WithoutAuthenticationHeader<TReq, TResp>(string operationName, TReq request) =>
            Send<TReq, TResp>(operationName, request, new JsonSerializerSettings(), null);

        private static async Task<TResp> Send<TReq, TResp>(string operationName, TReq request, JsonSerializerSettings settings, string credential)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new HttpRequestException("The phone has no network access.");

            var message = new HttpRequestMessage(HttpMethod.Post, $"{ServerAddress.TrimEnd('/')}/{operationName}")
            {
                Content = new StringContent(JsonConvert.SerializeObject(request, settings), Encoding.UTF8, "application/json")
            };
            if (credential != null)
                message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credential)));

            using (var response = await _httpClient.SendAsync(message).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    return default(TResp);
                return JsonConvert.DeserializeObject<TResp>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), settings);
            }
        }

        #endregion
    }
}
