using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ControllerStandIn;
using M10Exception = DRAVEVIO.Robotics.Tpu.Common.M10Exception;
using DRAVEVIO.Robotics.Tpu.Logging.Abstractions;
using DRAVEVIO.Robotics.Tpu.Logging.Core;
using DRAVEVIO.Robotics.Tpu.Shell;
using DRAVEVIO.Robotics.Tpu.Shell.Update;
using RobotStudio.Services.RobApi.Transport.FileTransfer;
using Xunit;

namespace DRAVEVIO.Robotics.Tpu.Tests
{
    public class UpdateManagerTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so these lists start empty
        /// every time.
        /// </summary>
        private readonly List<string> _progress = new();
        private readonly List<int> _shutdowns = new();

        /// <summary>
        /// An update manager on fresh folders, with the built installer program and a history
        /// holding the given versions.
        /// </summary>
        private static UpdateManager CreateManager(IRobFileTransfer fileTransfer, params (string Id, string Version)[] history)
        {
            // Changes the process-wide settings; every later manager, including a reloaded one,
            // sees these folders until the next CreateManager call.
            PlatformSettings settings = SettingsManager.Settings;
            settings.LocalUpdateFolder = TestEnvironment.NewFolder();
            settings.HistoryFolder = TestEnvironment.NewFolder();
            settings.UpdateShellFolder = Path.Combine(TestEnvironment.NewFolder(), "Tpu.UpdateShell");
            // The installer program is built next to the tests, so the base directory is used as
            // the installer folder.
            settings.InstallerFolder = AppContext.BaseDirectory;
            var saved = new UpdateHistory();
            foreach (var (id, version) in history)
                saved.History[id] = new HistoryItem { Id = id, Version = version, InstallDate = DateTime.Now };
            // Written before Init so that the manager starts with these versions as installed.
            File.WriteAllText(Path.Combine(settings.HistoryFolderFull, "UpdateHistory.json"), JsonSerializer.Serialize(saved));

            var manager = new UpdateManager(fileTransfer, new TraceLogger(LogLevel.None));
            manager.Init();
            return manager;
        }

        private Task Install(UpdateManager manager, params UpdateInfo[] updates)
        {
            // Without a cancellation source, as the shell installs an OS image.
            return manager.InstallUpdates(updates.ToList(), p => { _progress.Add(p.Message); return Task.CompletedTask; }, _shutdowns.Add, null);
        }

        /// <summary>
        /// Every script update has version 3.1 and the parameters "-x 1", and its install.sh exits
        /// with the given code.
        /// </summary>
        private static UpdateInfo ScriptUpdate(string id, int exitCode) => new UpdateInfo
        {
            Id = id, DisplayName = id, Version = new Version(3, 1), UpdateType = UpdateType.FlexPendantApp,
            Path = InstallerTests.CreateUpdateFolder(exitCode), InstallationFilePath = "install.sh", Parameters = "-x 1",
        };

        [Fact]
        public async Task ControllerUpdatesAreDownloadedAndFilteredAgainstTheHistory()
        {
            string files = TestEnvironment.NewFolder();
            string remote = Path.Combine(files, "products", "FlexPendant");
            Directory.CreateDirectory(Path.Combine(remote, "A"));
            File.WriteAllText(Path.Combine(remote, "A", "install.sh"), "echo A");
            // A (2.0, with a leading slash on its path and an installation file) is newer than its
            // history entry 1.0, while B (1.0) matches its entry.
            File.WriteAllText(Path.Combine(remote, "updates.xml"), @"<Updates>
  <Update type=""FlexPendantApp""><Id>A</Id><DisplayName>App A</DisplayName><Version>2.0</Version><Path>/A</Path><InstallationFilePath>install.sh</InstallationFilePath></Update>
  <Update type=""FlexPendantApp""><Id>B</Id><DisplayName>App B</DisplayName><Version>1.0</Version><Path>B</Path></Update>
</Updates>");

            using var controller = new Controller("--files", files);
            using UpdateManager manager = CreateManager(RobFileTransferFactory.CreateRwsFileTransfer(controller.Url, new NetworkCredential("Default User", "robotics"), null), ("A", "1.0"), ("B", "1.0"));

            // Without controller access, nothing is fetched.
            Assert.Empty(await manager.GetUpdates(controllerAccess: false, usbOnly: false));
            IList<UpdateInfo> updates = await manager.GetUpdates(controllerAccess: true, usbOnly: false);
            // GetUpdates returns both entries, including B, which has the same version as
            // installed; the filtering comes later.
            Assert.Equal(new[] { "A", "B" }, updates.Select(u => u.Id));
            UpdateInfo a = updates[0];
            // The installed version is taken from the history written in CreateManager.
            Assert.Equal(("Controller", "products/FlexPendant", new Version(1, 0)), (a.Source, a.RemotePath, a.InstalledVersion));
            Assert.Equal("echo A", File.ReadAllText(Path.Combine(a.Path, a.InstallationFilePath)));
            // A's files were downloaded into the local update folder, and its Path points there.
            Assert.StartsWith(SettingsManager.Settings.LocalUpdateFolderFull, a.Path);

            // Only A passes, because 2.0 is greater than the installed 1.0 and B's 1.0 is not.
            Assert.Equal(new[] { a }, manager.FilterUpdates(updates));
            // Force lets B through even though its version is already installed.
            updates[1].Force = true;
            Assert.Equal(2, manager.FilterUpdates(updates).Count());
        }

        [Fact]
        public async Task TheInstallerCarriesOutAnUpdateAndTheHistoryKeepsItsVersion()
        {
            using UpdateManager manager = CreateManager(null);
            UpdateInfo good = ScriptUpdate("App", 0), bad = ScriptUpdate("Broken", 3);
            await Install(manager, good, bad);

            // The parameters reached the script split into two arguments.
            Assert.Equal(new[] { "-x", "1" }, File.ReadAllLines(Path.Combine(good.Path, "args.txt")));
            Assert.Contains("Installing install.sh", _progress);
            Assert.Contains("install.sh succeeded", _progress);
            Assert.Contains("install.sh failed with exit code 3", _progress);
            // The last progress message names the failed update through its ToString.
            Assert.Equal($"Installing {bad} failed", _progress[^1]);
            Assert.Equal(new Version(3, 1), manager.GetInstalledVersion("App"));
            // A failed update is not recorded; an unknown id gives version 0.0.
            Assert.Equal(new Version(), manager.GetInstalledVersion("Broken"));
            // Neither update is an update shell, so no shutdown code was reported.
            Assert.Empty(_shutdowns);

            // A new manager on the same settings reads the history that the first one saved.
            using var reloaded = new UpdateManager(null, new TraceLogger(LogLevel.None));
            reloaded.Init();
            Assert.Equal(new Version(3, 1), reloaded.GetInstalledVersion("App"));
        }

        [Fact]
        public async Task AnUpdateShellIsReplacedWhileRunningKeepingThePreviousWhichRevertBringsBack()
        {
            using UpdateManager manager = CreateManager(null);
            // This folder does not exist until the first shell update is installed.
            string folder = SettingsManager.Settings.UpdateShellFolderFull;
            UpdateInfo ShellUpdate(int major)
            {
                string source = TestEnvironment.NewFolder();
                File.WriteAllText(Path.Combine(source, "shell.dll"), $"v{major}");
                // A copy of sleep gives the shell folder an executable that can be started from
                // it.
                File.Copy("/bin/sleep", Path.Combine(source, "sleep"));
                return new UpdateInfo { Id = "TPU.UpdateShell", DisplayName = "UpdateShell", Version = new Version(major, 0), UpdateType = UpdateType.UpdateShell, Path = source };
            }

            // A program running from the folder, as the shell itself: its files can be moved, not written over.
            var running = new List<Process>();
            void StartFromFolder() => running.Add(Process.Start(Path.Combine(folder, "sleep"), "60"));
            try
            {
                // With no previous shell kept yet, there is nothing to revert to.
                Assert.False(manager.RevertToPrevUpdateShell());
                await Install(manager, ShellUpdate(1));
                StartFromFolder();
                // The second install happens while a process runs from the folder; the old
                // contents are moved to a folder with ".Previous" appended.
                await Install(manager, ShellUpdate(2));
                Assert.Equal("v2", File.ReadAllText(Path.Combine(folder, "shell.dll")));
                Assert.Equal("v1", File.ReadAllText(Path.Combine(folder + ".Previous", "shell.dll")));
                // Each shell install reported shutdown code 0, one per install.
                Assert.Equal(new[] { 0, 0 }, _shutdowns);
                Assert.Equal(new Version(2, 0), manager.GetInstalledVersion("TPU.UpdateShell"));

                StartFromFolder();
                // Revert succeeds while a program runs from the current folder, bringing back v1
                // and the history version 1.0.
                Assert.True(manager.RevertToPrevUpdateShell());
                Assert.Equal("v1", File.ReadAllText(Path.Combine(folder, "shell.dll")));
                Assert.False(Directory.Exists(folder + ".Previous"));
                Assert.Equal(new Version(1, 0), manager.GetInstalledVersion("TPU.UpdateShell"));
                // The previous folder was used up by the first revert, so a second one fails.
                Assert.False(manager.RevertToPrevUpdateShell());
            }
            finally
            {
                // The sleep processes would otherwise run for 60 seconds after the test.
                running.ForEach(p => p.Kill());
            }
        }

        [Fact]
        public async Task ChecksumIsTheSha256OfTheInstallationFile()
        {
            using UpdateManager manager = CreateManager(null);
            UpdateInfo update = ScriptUpdate("OS", 0);
            // The expected checksum is the lowercase hex SHA-256 of install.sh's bytes.
            update.Checksum = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(Path.Combine(update.Path, "install.sh")))).ToLowerInvariant();
            Assert.True(await manager.VerifyChecksum(update));

            // A hash of the right length but the wrong value is rejected, and so is a missing
            // checksum.
            update.Checksum = new string('0', 64);
            Assert.False(await manager.VerifyChecksum(update));
            update.Checksum = null;
            Assert.False(await manager.VerifyChecksum(update));
        }

        [Fact]
        public async Task ACancelledInstallStopsBeforeTheNextUpdate()
        {
            using UpdateManager manager = CreateManager(null);
            UpdateInfo first = ScriptUpdate("First", 0), second = ScriptUpdate("Second", 0);
            var cancellation = new CancellationTokenSource();
            // The first progress message cancels the source; the update already under way still
            // completes.
            await manager.InstallUpdates(new List<UpdateInfo> { first, second }, p => { cancellation.Cancel(); return Task.CompletedTask; }, _shutdowns.Add, cancellation);

            Assert.Equal(new Version(3, 1), manager.GetInstalledVersion("First"));
            Assert.Equal(new Version(), manager.GetInstalledVersion("Second"));
            // The second script never ran, so cancellation is checked between updates.
            Assert.False(File.Exists(Path.Combine(second.Path, "args.txt")));
        }

        [Fact]
        public async Task RemovingTheAppPassesOnTheInstallersExitCodeAndNeedsTheInstaller()
        {
            using UpdateManager manager = CreateManager(null, ("DRAVEVIORobotics.FlexPendant", "1.14.3.0"));
            // Off Windows the installer refuses to remove an app package.
            Assert.Equal(1, await manager.RemoveFpApp());
            // The failed removal leaves the history entry in place.
            Assert.Equal(new Version(1, 14, 3, 0), manager.GetInstalledVersion("DRAVEVIORobotics.FlexPendant"));

            // An empty installer folder has no installer program, so RemoveFpApp throws instead of
            // returning a code.
            SettingsManager.Settings.InstallerFolder = TestEnvironment.NewFolder();
            var error = await Assert.ThrowsAsync<M10Exception>(() => manager.RemoveFpApp());
            Assert.True(error.InvokeFallbackBaseLine);
        }
    }
}
