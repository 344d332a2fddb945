using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi.Internal;

namespace RobotStudio.Services.RobApi
{
    /// <summary>
    /// Client of the controller's web services, with credentials given as "user:password".
    /// </summary>
    public class RwsClient : IDisposable
    {
        private readonly HttpClient _client;
        private string _credentials;

        public RwsClient(Uri address, string credentials)
        {
            // No session cookie is kept, so every access check stands on its own credentials.
            _client = RwsHttp.CreateClient(address, useCookies: false);
            _credentials = credentials;
        }

        /// <summary>
        /// True when the controller accepts the credentials (null for the client's own), false
        /// when it refuses them. Network failures and other error statuses throw.
        /// </summary>
        public async Task<bool> GetHasAccess(string credentials)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "rw/system");
            request.Headers.Authorization = RwsHttp.BasicAuthorization(credentials ?? _credentials);
            using HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                return false;

            response.EnsureSuccessStatusCode();
            return true;
        }

        public void UpdateCredentials(string credentials)
        {
            _credentials = credentials;
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
