using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace RobotStudio.Services.RobApi.Internal
{
    /// <summary>
    /// HTTP clients for the controller's web services, which authenticate each request with
    /// "user:password" (HTTP Basic).
    /// </summary>
    internal static class RwsHttp
    {
        public static HttpClient CreateClient(Uri address, bool useCookies)
        {
            var handler = new SocketsHttpHandler { UseCookies = useCookies, UseProxy = false };
            // The controller presents a self-signed certificate.
            handler.SslOptions.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            return new HttpClient(handler) { BaseAddress = new Uri(address.AbsoluteUri.TrimEnd('/') + "/") };
        }

        public static AuthenticationHeaderValue BasicAuthorization(string credentials)
        {
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials ?? string.Empty)));
        }
    }
}
