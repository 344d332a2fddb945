// Stand-in for the robot controller, a device that is not here. A small HTTP server on loopback
// that answers the requests the shell makes of a controller: the startup service (startupmode,
// startupinfo, language, currenttime, installedproducts), the web services' access check
// (rw/system) and file service (fileservice/<path>). Every answer is computed from the options it
// is started with and from the folder it serves as the controller's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ControllerStandIn
{
    public sealed class Controller : IDisposable
    {
        private readonly Dictionary<string, string> _options = new(StringComparer.OrdinalIgnoreCase)
        {
            ["url"] = "http://127.0.0.1:8080/",
            ["mode"] = "System",
            ["state"] = "Running",
            ["details"] = "OK",
            ["language"] = "en",
            ["rw-version"] = "7.13.1.2",
            ["user"] = "Default User",
            ["password"] = "robotics",
            ["files"] = ".",
        };
        private readonly HttpListener _listener = new();
        private readonly Task _serving;

        /// <summary>
        /// Starts listening; args are "--option value" pairs naming the options above.
        /// </summary>
        public Controller(params string[] args)
        {
            for (int i = 0; i < args.Length; i += 2)
            {
                string name = args[i].StartsWith("--", StringComparison.Ordinal) ? args[i][2..] : null;
                if (name == null || !_options.ContainsKey(name) || i + 1 == args.Length)
                    throw new ArgumentException($"Unknown option or missing value: {args[i]}. Options: --{string.Join(" --", _options.Keys)}");
                _options[name] = args[i + 1];
            }
            _listener.Prefixes.Add(_options["url"]);
            _listener.Start();
            _serving = Task.Run(Serve);
        }

        public string Url => _options["url"];

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
            Console.WriteLine($"{request.HttpMethod} /{path}");
            switch (path)
            {
                case "startupmode":
                    WriteJson(response, new { body = new { startupmode = _options["mode"] } });
                    return;
                case "startupinfo":
                    WriteJson(response, new { body = new { state = _options["state"], details = _options["details"] } });
                    return;
                case "language":
                    WriteJson(response, new { body = new { language = _options["language"] } });
                    return;
                case "currenttime":
                    WriteJson(response, new { body = new { time_t = DateTimeOffset.UtcNow.ToUnixTimeSeconds() } });
                    return;
                case "installedproducts":
                    WriteJson(response, new { body = new { products = new[] { new { name = "RobotControl", version = _options["rw-version"] } } } });
                    return;
            }

            if (request.Headers["Authorization"] != BasicAuthorization())
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"controller\"");
                return;
            }

            if (path == "rw/system")
            {
                WriteJson(response, new { _embedded = new { resources = new[] { new { _type = "sys-system", rwversion = _options["rw-version"] } } } });
            }
            else if (path == "fileservice" || path.StartsWith("fileservice/", StringComparison.Ordinal))
            {
                string local = Path.Combine(_options["files"], path["fileservice".Length..].TrimStart('/'));
                if (Directory.Exists(local))
                {
                    var resources = new DirectoryInfo(local).GetFileSystemInfos()
                        .Select(e => new { _type = e is DirectoryInfo ? "fs-dir" : "fs-file", _title = e.Name });
                    WriteJson(response, new { _embedded = new { resources } });
                }
                else if (File.Exists(local))
                {
                    byte[] content = File.ReadAllBytes(local);
                    response.ContentType = "application/octet-stream";
                    response.OutputStream.Write(content, 0, content.Length);
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private string BasicAuthorization()
        {
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_options["user"] + ":" + _options["password"]));
        }

        private static void WriteJson(HttpListenerResponse response, object value)
        {
            byte[] content = JsonSerializer.SerializeToUtf8Bytes(value);
            response.ContentType = "application/json";
            response.OutputStream.Write(content, 0, content.Length);
        }

        public void Dispose()
        {
            _listener.Close();
            _serving.Wait();
        }

        public static int Main(string[] args)
        {
            using var controller = new Controller(args);
            Console.WriteLine($"Controller stand-in listening on {controller.Url} (Ctrl+C stops it)");
            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            return 0;
        }
    }
}
