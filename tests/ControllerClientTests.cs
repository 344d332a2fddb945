using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ControllerStandIn;
using DRAVEVIO.Robotics.Tpu.Logging.Abstractions;
using DRAVEVIO.Robotics.Tpu.Logging.Core;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.API;
using RobotStudio.Services.RobApi.Transport.FileTransfer;
using Xunit;

namespace DRAVEVIO.Robotics.Tpu.Tests
{
    public class ControllerClientTests
    {
        public ControllerClientTests()
        {
            RobStartup.Logger = new TraceLogger(LogLevel.None);
            RobStartup.IPAddress = "127.0.0.1";
        }

        /// <summary>
        /// Subscribes the way the shell does and gives the first raised value that passes until.
        /// </summary>
        private static async Task<T> WaitForEvent<T>(Action<EventHandler<T>, string> subscribe, Action<EventHandler<T>, string> unsubscribe, Func<T, bool> until)
        {
            // With RunContinuationsAsynchronously, the awaiting test goes on outside the handler
            // and does not block the thread that raised the event.
            var raised = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult, because matching values can keep arriving after the first one, and a
            // second SetResult would throw.
            EventHandler<T> handler = (sender, value) => { if (until(value)) raised.TrySetResult(value); };
            subscribe(handler, "test");
            try
            {
                // If no value passes within 20 s, WaitAsync throws a TimeoutException, so the test
                // fails instead of hanging.
                return await raised.Task.WaitAsync(TimeSpan.FromSeconds(20));
            }
            finally
            {
                // Unsubscribing in finally also removes the handler after a timeout, so it does
                // not keep receiving values in later tests.
                unsubscribe(handler, "test");
            }
        }

        [Fact]
        public async Task StartupServiceGivesTheControllersModeStateLanguageTimeAndVersion()
        {
            using (new Controller("--state", "Running", "--details", "SYS_FAIL", "--language", "de", "--rw-version", "7.15.2.31"))
            {
                Assert.Equal(RobStartupMode.System, await WaitForEvent<RobStartupMode>(RobStartup.SubscribeOnStartupMode, RobStartup.UnsubscribeOnStartupMode, m => m != RobStartupMode.Unknown));
                RobStartupInfo info = await WaitForEvent<RobStartupInfo>(RobStartup.SubscribeOnStartupInfo, RobStartup.UnsubscribeOnStartupInfo, i => i.State != RobStartupState.Unknown);
                Assert.Equal(new RobStartupInfo(RobStartupState.Running, "SYS_FAIL"), info);
                Assert.Equal(RobStartup.RwSystem.VC, RobStartup.SystemType);
                Assert.Equal("de", await RobStartup.GetControllerLanguage(throwOnError: true));
                Assert.InRange(await RobStartup.GetControllerTime(), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60);
                Assert.Equal("7.15.2.31", (await RobStartup.GetRwVersion()).ToString());
            }

            using (new Controller("--mode", "installer", "--state", "Starting"))
            {
                Assert.Equal(RobStartupMode.InstallerSystem, await WaitForEvent<RobStartupMode>(RobStartup.SubscribeOnStartupMode, RobStartup.UnsubscribeOnStartupMode, m => m != RobStartupMode.Unknown));
            }
        }

        [Fact]
        public async Task WithNoControllerTheModeIsUnknownAndThereIsNoVersion()
        {
            RobStartup.IPAddress = "127.0.0.9";
            Assert.Equal(RobStartupMode.Unknown, await WaitForEvent<RobStartupMode>(RobStartup.SubscribeOnStartupMode, RobStartup.UnsubscribeOnStartupMode, m => true));
            Assert.Null(await RobStartup.GetRwVersion());
            await Assert.ThrowsAsync<HttpRequestException>(() => RobStartup.GetControllerLanguage(throwOnError: true));
        }

        /// <summary>
        /// Subscribes again 1.5 s after a first subscription and counts what the new handler gets
        /// in the next 4 s: one poll with one timer (at 3 s), two with the first timer still on.
        /// </summary>
        private static async Task<int> PollsAfterSubscribingAgain<T>(Action<EventHandler<T>, string> subscribe, Action<EventHandler<T>, string> unsubscribe, Action between)
        {
            // This handler only keeps a first subscription, and the timer it started, alive during
            // the count.
            EventHandler<T> first = (sender, value) => { };
            int polls = 0;
            EventHandler<T> counting = (sender, value) => Interlocked.Increment(ref polls);
            subscribe(first, "test");
            await Task.Delay(1500);
            between();
            subscribe(counting, "test");
            // The count covers the 4 s from 1.5 s to 5.5 s after the first subscription.
            await Task.Delay(4000);
            unsubscribe(counting, "test");
            unsubscribe(first, "test");
            return polls;
        }

        [Fact]
        public async Task SubscribingAgainKeepsOnePollingTimer()
        {
            RobStartup.IPAddress = "127.0.0.9";
            // The startup mode is reset between the two subscriptions and the startup info is not;
            // each must still give exactly one poll.
            Assert.Equal(1, await PollsAfterSubscribingAgain<RobStartupMode>(RobStartup.SubscribeOnStartupMode, RobStartup.UnsubscribeOnStartupMode, RobStartup.ResetSubcriptions));
            Assert.Equal(1, await PollsAfterSubscribingAgain<RobStartupInfo>(RobStartup.SubscribeOnStartupInfo, RobStartup.UnsubscribeOnStartupInfo, () => { }));
        }

        [Fact]
        public async Task RwsClientAcceptsOnlyTheControllersCredentials()
        {
            using var controller = new Controller("--user", "Operator", "--password", "pass word");
            using var client = new RwsClient(new Uri(controller.Url), "Operator:pass word");
            // Per these asserts, null checks the client's stored credentials, while a string
            // checks those credentials instead and leaves the stored ones as they were.
            Assert.True(await client.GetHasAccess(null));
            Assert.False(await client.GetHasAccess("Operator:other"));
            client.UpdateCredentials("Operator:other");
            Assert.False(await client.GetHasAccess(null));
        }

        [Fact]
        public async Task FileTransferListsAndDownloadsTheControllersFilesWithItsCredentials()
        {
            string files = TestEnvironment.NewFolder();
            string remoteFolder = Path.Combine(files, "products", "FlexPendant");
            Directory.CreateDirectory(Path.Combine(remoteFolder, "App 1"));
            // Byte i is i * 7 kept to its low 8 bits, which repeats only every 256 bytes, so a
            // truncated, shifted or reordered download fails the comparison.
            byte[] content = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(remoteFolder, "App 1", "setup.bin"), content);
            File.WriteAllText(Path.Combine(remoteFolder, "update.xml"), "<Updates />");

            using var controller = new Controller("--files", files);
            IRobFileTransfer transfer = RobFileTransferFactory.CreateRwsFileTransfer(controller.Url, new NetworkCredential("Default User", "robotics"), SynchronizationContext.Current);

            var entries = await transfer.GetDirectoryContentsAsync("products/FlexPendant");
            // The listing is sorted by name because the order of directory entries is not fixed;
            // "App 1" must come back as a folder and "update.xml" as a file.
            Assert.Equal(new[] { new RobFileEntry("App 1", true), new RobFileEntry("update.xml", false) }, entries.OrderBy(e => e.Name));
            string local = Path.Combine(TestEnvironment.NewFolder(), "setup.bin");
            await transfer.DownloadFileAsync("products/FlexPendant/App 1/setup.bin", local);
            Assert.Equal(content, File.ReadAllBytes(local));

            IRobFileTransfer refused = RobFileTransferFactory.CreateRwsFileTransfer(controller.Url, new NetworkCredential("Default User", "wrong"), null);
            var error = await Assert.ThrowsAsync<HttpRequestException>(() => refused.GetDirectoryContentsAsync("products/FlexPendant"));
            Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
        }
    }
}
