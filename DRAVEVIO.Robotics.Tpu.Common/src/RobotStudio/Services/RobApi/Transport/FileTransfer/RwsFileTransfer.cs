/*
 * Implements the file reading interface over one HttpClient that sends the Basic credentials with
 * every request. Both operations build their path with FileServicePath and call
 * EnsureSuccessStatusCode before reading a body. A listing is parsed with Newtonsoft and mapped to
 * entries, while a download streams into a local file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RobotStudio.Services.RobApi.Internal;

namespace RobotStudio.Services.RobApi.Transport.FileTransfer
{
    /// <summary>
    /// The controller's file service: a folder is listed as JSON, a file comes as its bytes. A
    /// refused request throws HttpRequestException with the status.
    /// </summary>
    internal class RwsFileTransfer : IRobFileTransfer
    {
        private readonly HttpClient _client;

        public RwsFileTransfer(Uri address, string credentials)
        {
            // The session cookie is kept, so a folder's downloads share one controller session.
            _client = RwsHttp.CreateClient(address, useCookies: true);
            _client.DefaultRequestHeaders.Authorization = RwsHttp.BasicAuthorization(credentials);
        }

        public async Task<IList<RobFileEntry>> GetDirectoryContentsAsync(string remoteFolder)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, FileServicePath(remoteFolder));
            // Asks for the versioned HAL JSON form, whose embedded resources list is what the
            // parse below reads.
            request.Headers.Accept.ParseAdd("application/hal+json;v=2.0");
            using HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            JObject listing = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            // Each embedded resource becomes an entry named by its title, with the type fs-dir
            // marking a folder. A listing without that list gives an empty result.
            return listing.SelectTokens("_embedded.resources[*]")
                .Select(r => new RobFileEntry((string)r["_title"], (string)r["_type"] == "fs-dir"))
                .ToList();
        }

        public async Task DownloadFileAsync(string remoteFile, string localFile)
        {
            using HttpResponseMessage response = await _client.GetAsync(FileServicePath(remoteFile), HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            using FileStream file = File.Create(localFile);
            // ResponseHeadersRead lets the body stream into the file as it arrives, so it is not
            // buffered in memory first.
            await response.Content.CopyToAsync(file).ConfigureAwait(false);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        private static string FileServicePath(string remotePath)
        {
            // The path is split on both slash kinds, empty segments are dropped and each segment
            // is escaped, e.g. "\products//Flex Pendant" becomes
            // "fileservice/products/Flex%20Pendant".
            return "fileservice/" + string.Join("/", remotePath.Split('/', '\\', StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString));
        }
    }
}
