/*
 * Polls a robot controller's startup service over HTTP on port 8080 and reports its startup mode
 * and startup info to subscribed handlers. It also offers one-off queries for time, language,
 * installed products and RobotControl version, plus mode switches and restarts. The first
 * subscription starts a shared three-second timer, and each tick runs PollMode and PollInfo, which
 * call GetControllerStartupMode or GetControllerStartupInfo and raise the matching event. Every
 * request goes through GetStartupProperty or PostStartupProperty. These need IPAddress set, share
 * one SocketsHttpHandler and flatten the JSON reply into key/value pairs through RwsParser. Most
 * failures are logged and turned into default results rather than thrown, and PollMode records the
 * detected controller family in _rwSystem for later polls.
 */
using DRAVEVIO.Robotics.Tpu.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using RobotStudio.Services.RobApi.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;

namespace RobotStudio.Services.RobApi.API
{
    /// <summary>
    /// Static class for handling startup events on the robot controller.
    /// </summary>
    public static class RobStartup
    {
        #region private fields

        /// <summary>
        /// Timer period in milliseconds between two polling ticks.
        /// </summary>
        private const int pollingInterval = 3000;         // 3 sec.
        /// <summary>
        /// Per-request HttpClient timeout in milliseconds, used by the polls and by most one-off
        /// queries.
        /// </summary>
        private const int pollingTimeout = 2000;          // 2 sec.
        /// <summary>
        /// The single polling timer; SetTimer replaces it and it is stopped when the last
        /// subscriber leaves.
        /// </summary>
        private static Timer Timer;
        /// <summary>
        /// Detected controller family, starting as unknown; PollMode sets it to Modular when the
        /// controller reports System or Installer mode, and while it is IRC5 neither poll sends a
        /// request.
        /// </summary>
        private static RwSystem _rwSystem = RwSystem.unknown;
        /// <summary>
        /// Set for the whole of a tick's polls so that a tick arriving while the previous one still
        /// awaits is skipped instead of overlapping; two 2000 ms timeouts take 4000 ms, so the tick
        /// at 3000 ms is dropped.
        /// </summary>
        private static bool busy = false;

        /// <summary>
        /// One handler shared by every HttpClient created here, so connections and cookies carry
        /// over between requests; each client is built with disposeHandler false so it stays alive.
        /// </summary>
        private static SocketsHttpHandler _socketsHandler = InitializeSocketsHandler();
        #endregion

        #region internal fields

        /// <summary>
        /// Raised from PollMode; handlers attach through SubscribeOnStartupMode so that the timer
        /// gets started.
        /// </summary>
        private static event EventHandler<RobStartupMode> StartupModeChanged;
        /// <summary>
        /// Raised from PollInfo on every tick while the system is not IRC5, with the Unknown state
        /// and empty details when the request fails.
        /// </summary>
        private static event EventHandler<RobStartupInfo> StartupInfoChanged;

        public static RwSystem SystemType => _rwSystem;
        #endregion

        #region public properties

        /// <summary>
        /// Host put into every request URL; while it is null or empty, both request methods return
        /// an empty list without sending anything.
        /// </summary>
        public static string IPAddress { get; set; }

        /// <summary>
        /// Receives every exception, warning and verbose trace from this class.
        /// </summary>
        public static ILogger Logger { get; set; }

        #endregion

        #region private methods

        /// <summary>
        /// Handling timer tick event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static async void OnTimerEvent(object sender, ElapsedEventArgs e)
        {
            // Catches everything because an exception escaping an async void timer handler has no
            // caller and would be rethrown on the thread pool.
            try
            {
                // After ResetSubcriptions or the last unsubscribe, ticks do nothing.
                if (HasClients)
                {
                    if (!busy)
                    {
                        try
                        {
                            busy = true;
                            // Each poll runs only when its own event has a handler, so mode-only
                            // subscribers cause no info requests and vice versa.
                            if (StartupModeChanged != null)
                            {
                                await PollMode().ConfigureAwait(false);
                            }
                            if (StartupInfoChanged != null)
                            {
                                await PollInfo().ConfigureAwait(false);
                            }
                        }
                        finally
                        {
                            // Cleared in finally so a poll that throws does not leave every later
                            // tick skipped.
                            busy = false;
                        }
                    }
                }          
            }
            catch (Exception ex)
            {
                Logger.Verbose(ex, "RobStartup_Timer_Tick");
            }
        }

        private static async Task PollMode()
        {
            // The mode request is skipped once the system is known to be IRC5.
            if (_rwSystem != RwSystem.IRC5)
            {
                try
                {
                    // Try OmniCore
                    RobStartupMode mode = await GetControllerStartupMode().ConfigureAwait(false);

                    // A System or Installer reply marks the system Modular and raises the event;
                    // Unknown, which also stands for no data, a timeout or a failed request,
                    // raises the event too; any other value raises nothing.
                    switch (mode)
                    {
                        case RobStartupMode.System:
                        case RobStartupMode.Installer:
                            _rwSystem = RwSystem.Modular;
                            StartupModeChanged?.Invoke(null, mode);
                            break;

                        case RobStartupMode.Unknown:
                            if (_rwSystem != RwSystem.IRC5)
                            {
                                StartupModeChanged?.Invoke(null, mode);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex, "PollMode OmniCore");
                }
            }

            // Not OmniCore
            if (_rwSystem != RwSystem.Modular)
            {
                // Reached whenever _rwSystem is not Modular, including right after an Unknown
                // reply; the block sends no request.
                try
                {
                    // Not supported as IRC5 intentionally blocks returning the startup mode
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex, "PollMode Unsupported");
                }
            }
        }


        private static async Task PollInfo()
        {
            // GetControllerStartupInfo returns a default instead of throwing, so subscribers are
            // notified even when the request failed.
            if (_rwSystem != RwSystem.IRC5)
            {
                try
                {
                    RobStartupInfo info = await GetControllerStartupInfo().ConfigureAwait(false);
                    StartupInfoChanged?.Invoke(null, info);
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex, "PollInfo");
                }
            }
        }

        /// <summary>
        /// Returns Unknown when IPAddress is empty, the reply is empty or non-success, or the
        /// request is cancelled by its timeout; overrideTimeout replaces the 2000 ms default.
        /// </summary>
        internal static async Task<RobStartupMode> GetControllerStartupMode(int? overrideTimeout = null)
        {
            RobStartupMode mode = RobStartupMode.Unknown;

            try
            {
                List<KeyValuePair<string, string>> data = await GetStartupProperty("startupmode", overrideTimeout ?? RobStartup.pollingTimeout).ConfigureAwait(false);
                if (data != null && data.Any())
                {
                    // Only the exact key body.startupmode is read, and its value is parsed
                    // ignoring case, so "installer" matches Installer.
                    Enum.TryParse((data.FirstOrDefault(n => n.Key == "body.startupmode").Value), ignoreCase: true, out mode);
                }
            }
            catch (OperationCanceledException)
            {
                // OmniCore has DosGuard active. This means we can't query it too often. Let's just catch these silently until it's sorted out.
            }
            catch (Exception e)
            {
                Logger.Exception(e, "GetControllerStartupMode");
            }

            return mode;
        }

        /// <summary>
        /// Starts from State Unknown with empty Details and fills each part from whichever
        /// flattened key ends in state or details, compared ignoring case.
        /// </summary>
        private static async Task<RobStartupInfo> GetControllerStartupInfo()
        {
            RobStartupInfo info = new RobStartupInfo(RobStartupState.Unknown, String.Empty);
            try
            {
                List<KeyValuePair<string, string>> data =
                    await GetStartupProperty("startupinfo", pollingTimeout).ConfigureAwait(false);
                if (data != null && data.Any())
                {
                    if (Enum.TryParse((data.FirstOrDefault(n => n.Key.EndsWith("state", StringComparison.OrdinalIgnoreCase))
                        .Value),
                        true,
                        out RobStartupState state))
                    {
                        // State is overwritten only when parsing succeeds, so an unrecognised
                        // value leaves Unknown.
                        info.State = state;
                    }
                    // Details becomes null when no key ends in details, because the default pair
                    // has a null Value.
                    info.Details = data.FirstOrDefault(n => n.Key.EndsWith("details", StringComparison.OrdinalIgnoreCase))
                        .Value;
                }
            }
            catch (TaskCanceledException)
            {
                // Timed-out, happens when we have DosGuard enabled in OmniCore
            }
            catch (OperationCanceledException)
            {
                // OmniCore has DosGuard active. This means we can't query it too often. Let's just catch these silently until it's sorted out.
            }
            catch (Exception e)
            {
                Logger.Exception(e, "GetControllerStartupInfo");
            }

            return info;
        }

        /// <summary>
        /// Reads body.time_t as an unsigned integer; 0 is returned when the key is absent, not
        /// numeric or negative, or when the request fails, so 0 doubles as the failure value.
        /// </summary>
        public static async Task<uint> GetControllerTime()
        {
            uint time = 0;
            try
            {
                List<KeyValuePair<string, string>> data =
                    await GetStartupProperty("currenttime", pollingTimeout).ConfigureAwait(false);
                var value = data.FirstOrDefault(n => n.Key == "body.time_t").Value;
                if (uint.TryParse(value, out uint result))
                {
                    time = result;
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "GetControllerTime");
            }

            return time;
        }

        public static async Task<string> GetControllerLanguage(bool throwOnError = false)
        {
            string language = String.Empty;
            try
            {
                // With throwOnError, request errors and timeouts propagate from GetStartupProperty
                // and are rethrown below instead of logged; otherwise failures give an empty
                // string, and a reply without body.language gives null.
                List<KeyValuePair<string, string>> data =
                    await GetStartupProperty("language", pollingTimeout, throwOnError: throwOnError).ConfigureAwait(false);
                language = data.FirstOrDefault(n => n.Key == "body.language").Value;
            }
            catch (Exception e)
            {
                if (throwOnError)
                {
                    throw;
                }

                Logger.Exception(e, "GetControllerLanguage");
            }

            return language;
        }

        /// <summary>
        /// GetStartupProperty swallows its own errors, so this is an empty list when IPAddress is
        /// unset or the request fails, and null only if an exception reaches this catch.
        /// </summary>
        public static async Task<List<KeyValuePair<string, string>>> GetInstalledProducts()
        {
            List<KeyValuePair<string, string>> result = null;

            try
            {
                result = await GetStartupProperty("installedproducts", pollingTimeout).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "GetInstalledProducts");
            }

            return result;
        }

        /// <summary>
        /// Finds the entry whose key ends in .name with value RobotControl, swaps .name for
        /// .version in that key and parses the value found there, so a pair p.name = RobotControl
        /// leads to the key p.version; each missing step logs an error and returns null.
        /// </summary>
        public static async Task<DRAVEVIO.Robotics.Tpu.Common.SemanticVersion> GetRwVersion()
        {
            DRAVEVIO.Robotics.Tpu.Common.SemanticVersion version = null;
            try
            {
                var installedProducts = await GetInstalledProducts().ConfigureAwait(false);
                if (installedProducts == null || !installedProducts.Any())
                {
                    Logger.Error("Failed to get installed products from controller");
                    return version;
                }

                var robotControlValuePair = installedProducts.FirstOrDefault(x =>
                    x.Value == "RobotControl" &&
                    x.Key.EndsWith(".name", StringComparison.OrdinalIgnoreCase));

                // FirstOrDefault over KeyValuePair items yields the default pair when nothing
                // matches, so a null Key means not found.
                if (robotControlValuePair.Key == null)
                {
                    Logger.Error("Failed to get RobotControl product from controller");
                    return version;
                }

                // The replacement ignores case, and the lookup below compares keys ignoring case
                // as well, so .NAME and .Version still pair up.
                string versionKeyString = robotControlValuePair.Key.Replace(".name", ".version", StringComparison.OrdinalIgnoreCase);
                var versionKey = installedProducts.FirstOrDefault(x =>
                    x.Key.Equals(versionKeyString, StringComparison.OrdinalIgnoreCase));

                if (versionKey.Key == null)
                {
                    Logger.Error("Failed to get RobotControl version from controller");
                    return version;
                }

                string versionString = versionKey.Value;
                if (!DRAVEVIO.Robotics.Tpu.Common.SemanticVersion.TryParse(versionString, out DRAVEVIO.Robotics.Tpu.Common.SemanticVersion semanticVersion))
                {
                    Logger.Error($"Failed to parse semantic version from string '{versionString}'");
                    return version;
                }

                version = semanticVersion;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed getting RW version");
            }

            return version;
        }

        /// <summary>
        /// Chooses the request by current mode: Installer POSTs s97/restart and System GETs
        /// s97/restartcontroller. Any other mode, including Unknown from a failed mode query,
        /// throws NotSupportedException, which the catch logs, so the method completes normally in
        /// every case.
        /// </summary>
        internal static async Task RestartController(int timeOut = 4000)
        {
            try
            {
                RobStartupMode currentMode = await GetControllerStartupMode().ConfigureAwait(false);
                if (currentMode == RobStartupMode.Installer)
                {
                    await PostStartupProperty("s97/restart", timeOut).ConfigureAwait(false);
                }
                else if (currentMode == RobStartupMode.System)
                {
                    await GetStartupProperty("s97/restartcontroller", timeOut).ConfigureAwait(false);
                }
                else
                {
                    throw new NotSupportedException($"Restart of controller in mode {currentMode} not supported");
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "RestartController");
            }
        }

        /// <summary>
        /// Returns without a request when the controller is already in the target mode. Only
        /// Installer to System and System to Installer are handled; every other pair, including an
        /// Unknown current mode, throws NotSupportedException to the caller, while a failed POST is
        /// only logged inside PostStartupProperty.
        /// </summary>
        internal static async Task SetControllerInMode(RobStartupMode targetMode, int timeOut = 2000)
        {
            RobStartupMode currentMode = await GetControllerStartupMode().ConfigureAwait(false);
            if (currentMode == targetMode) return;

            if (currentMode == RobStartupMode.Installer && targetMode == RobStartupMode.System)
            {
                await PostStartupProperty("s97/start_rw", timeOut).ConfigureAwait(false);
            }
            else if (currentMode == RobStartupMode.System && targetMode == RobStartupMode.Installer)
            {
                await PostStartupProperty("s97/startRWInstaller", timeOut).ConfigureAwait(false);
            }
            else
            {
                throw new NotSupportedException($"Cannot move controller from {currentMode} mode to {targetMode} mode");
            }
        }

        private static async Task<List<KeyValuePair<string, string>>> GetStartupProperty(string property,
            int timeout = 4000, bool throwOnError = false)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();

            if (string.IsNullOrEmpty(IPAddress))
                return result;

            try
            {
                Uri uri = new Uri($"http://{IPAddress}:8080/{property}");

                // A new client per call lets each request set its own Timeout, which HttpClient
                // does not allow changing after its first request; false keeps the shared handler
                // from being disposed with the client.
                using (var client = new HttpClient(_socketsHandler, false))
                {
                    client.Timeout = TimeSpan.FromMilliseconds(timeout);
                    using (HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            if (!string.IsNullOrEmpty(data))
                                result = RwsParser.GetAllProperties(JObject.Parse(data));
                        }
                        else
                        {
                            Logger.Warning($"GET {property} status: {response.StatusCode} {response.ReasonPhrase ?? "<No reason phrase>"}");
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // OmniCore has DosGuard active. This means we should handle OperationCanceledException.
                // This can also happen if other clients are polling over the RWS API.
                if (throwOnError) throw;
            }
            catch (HttpRequestException e)
            {
                Logger.Verbose(e, "RobStartup::GetStartupProperty [" + property + "]");
                // With throwOnError, the caught exception is rethrown unchanged, which
                // GetControllerLanguage depends on.
                if (throwOnError) throw;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "RobStartup::GetStartupProperty [" + property + "]");
                if (throwOnError) throw;
            }

            return result;
        }

        /// <summary>
        /// Works like GetStartupProperty but sends a POST with no body; it has no throwOnError
        /// option, so every failure ends as a log entry and an empty list.
        /// </summary>
        private static async Task<List<KeyValuePair<string, string>>> PostStartupProperty(string property,
            int timeout = 4000)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(IPAddress))
                return result;
            try
            {
                Uri uri = new Uri($"http://{IPAddress}:8080/{property}");

                using (var client = new HttpClient(_socketsHandler, false))
                {
                    client.Timeout = TimeSpan.FromMilliseconds(timeout);
                    using (HttpResponseMessage response = await client.PostAsync(uri, content: null).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            if (!string.IsNullOrEmpty(data))
                                result = RwsParser.GetAllProperties(JObject.Parse(data));
                        }
                        else
                        {
                            Logger.Warning($"POST {property} status: {response.StatusCode} {response.ReasonPhrase ?? "<No reason phrase>"}");
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // OmniCore has DosGuard active. This means we can't query it too often. Let's just catch these silently until it's sorted out.
            }
            catch (Exception e)
            {
                Logger.Exception(e, "PostStartupProperty");
            }

            return result;
        }

        /// <summary>
        /// Each call creates a new Timer and disposes the one before it, which may still be
        /// running after ResetSubcriptions.
        /// </summary>
        private static void SetTimer()
        {
            Timer?.Dispose();
            // Create a timer with a three second interval.
            Timer = new Timer(pollingInterval);
            // Hook up the Elapsed event for the timer. 
            Timer.Elapsed += OnTimerEvent;
            // AutoReset makes the timer fire every 3000 ms until stopped, and Elapsed is raised on
            // the thread pool, which is why OnTimerEvent guards with busy.
            Timer.AutoReset = true;
            Timer.Enabled = true;
        }
        #endregion

        #region internal methods

        /// <summary>
        /// started is read before the handler is added, so the timer is replaced only for the first
        /// subscriber of either event; a mode subscriber joining existing info subscribers reuses
        /// the running timer.
        /// </summary>
        public static void SubscribeOnStartupMode(EventHandler<RobStartupMode> callback, [CallerMemberName] string method = "")
        {
            try
            {
                bool started = !HasClients;

                StartupModeChanged += callback;


                if (started)
                {
                    SetTimer();
                }

                ShowClients();
            }
            catch (Exception e)
            {
                Logger.Exception(e, "SubscribeOnStartupMode");
            }
        }

        public static void UnsubscribeOnStartupMode(EventHandler<RobStartupMode> callback, [CallerMemberName] string method = "")
        {
            try
            {
                StartupModeChanged -= callback;
                // The timer is stopped but not disposed once both events are empty; the next first
                // subscriber's SetTimer disposes and replaces it.
                if (!HasClients) { if (Timer != null) Timer.Stop(); }
                ShowClients();
            }
            catch (Exception e)
            {
                Logger.Exception(e, "UnsubscribeOnStartupMode");
            }
        }

        /// <summary>
        /// Removes every handler from both events but leaves the timer running; its ticks then find
        /// no clients and return, and the next subscriber gets a new timer.
        /// </summary>
        public static void ResetSubcriptions()
        {
            try
            {
                if (HasClients)
                {
                    var invocationList = StartupModeChanged?.GetInvocationList();
                    if (invocationList != null && invocationList.Any())
                    {
                        // OfType keeps the handlers of the event's delegate type so each can be
                        // removed with -=.
                        foreach (var eventHandler in invocationList.OfType<EventHandler<RobStartupMode>>())
                        {
                            StartupModeChanged -= eventHandler;
                        }
                    }
                    invocationList = StartupInfoChanged?.GetInvocationList();
                    if (invocationList != null && invocationList.Any())
                    {
                        foreach (var eventHandler in invocationList.OfType<EventHandler<RobStartupInfo>>())
                        {
                            StartupInfoChanged -= eventHandler;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "RobStartup.ResetSubcriptions");
            }
        }

        /// <summary>
        /// Counts the handlers on each event through GetInvocationList into local variables; both
        /// counts stay 0 when there are no clients.
        /// </summary>
        private static void ShowClients()
        {
            try
            {
                var countStartupModeChangedClients = 0;
                var countStartupInfoChangedClients = 0;
                if (HasClients)
                {
                    var invocationList = StartupModeChanged?.GetInvocationList();
                    if (invocationList != null && invocationList.Any())
                    {
                        countStartupModeChangedClients = invocationList.Length;
                    }
                    invocationList = StartupInfoChanged?.GetInvocationList();
                    if (invocationList != null && invocationList.Any())
                    {
                        countStartupInfoChangedClients = invocationList.Length;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "RobStartup.CheckClients");
            }
        }

        /// <summary>
        /// Removes all StartupInfoChanged handlers, letting SubscribeOnStartupInfo keep at most
        /// one.
        /// </summary>
        private static void ResetStartupInfoChanged()
        {
            try
            {
                var invocationList = StartupInfoChanged?.GetInvocationList();
                if (invocationList != null && invocationList.Any())
                {
                    foreach (var eventHandler in invocationList.OfType<EventHandler<RobStartupInfo>>())
                    {
                        StartupInfoChanged -= eventHandler;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "RobStartup.CheckStartupInfoChanged");
            }
        }

        /// <summary>
        /// Runs from the static field initializer before any request, assigns _socketsHandler
        /// itself and returns the same object. It allows up to 5 connections per controller, keeps
        /// cookies across all requests and bypasses any proxy.
        /// </summary>
        private static SocketsHttpHandler InitializeSocketsHandler()
        {
            var handler = new SocketsHttpHandler
            {
                MaxConnectionsPerServer = 5,
                UseCookies = true,
                UseProxy = false,
            };
            _socketsHandler = handler;
            return handler;
        }

        /// <summary>
        /// True while either event has a handler; it decides timer start and stop and guards each
        /// tick.
        /// </summary>
        private static bool HasClients => StartupModeChanged != null || StartupInfoChanged != null;

        public static void SubscribeOnStartupInfo(EventHandler<RobStartupInfo> callback, [CallerMemberName] string method = "")
        {
            try
            {
                // Removes every existing info subscriber before adding this one, so there is at
                // most one StartupInfoChanged handler. HasClients is read before the removal, so
                // a timer running for the removed subscriber goes on.
                bool started = !HasClients;
                ResetStartupInfoChanged();
                StartupInfoChanged += callback;

                if (started)
                {
                    SetTimer();
                }

                ShowClients();
            }
            catch (Exception e)
            {
                Logger.Exception(e, "SubscribeOnStartupInfo");
            }
        }

        /// <summary>
        /// Stops the timer once neither event has a handler left; the next first subscriber gets a
        /// fresh timer from SetTimer.
        /// </summary>
        public static void UnsubscribeOnStartupInfo(EventHandler<RobStartupInfo> callback, [CallerMemberName] string method = "")
        {
            try
            {
                StartupInfoChanged -= callback;
                if (!HasClients) { if (Timer != null) Timer.Stop(); }
                ShowClients();
            }
            catch (Exception e)
            {
                Logger.Exception(e, "UnsubscribeOnStartupInfo");
            }
        }
        #endregion

        /// <summary>
        /// Controller family detected by PollMode. IRC5 is 0, Modular and VC are both 1, and
        /// unknown is 2, so every check against Modular also holds for VC.
        /// </summary>
        public enum RwSystem
        {
            IRC5,
            Modular,
            unknown,
            VC = Modular
        }
    }
}
