/*
 * Runs the built installer program as a child process and checks what it reports over a named
 * pipe. RunInstaller opens the pipe server before starting the installer, collects one JSON
 * InstallerMessage per line until the installer closes its end, and then waits for its exit code.
 * CreateUpdateFolder makes a shell script that records the arguments it receives, which lets a
 * test compare the passed parameters with what the script saw; UpdateManagerTests reuses it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.Tpu.Shell;
using DRAVEVIO.Robotics.Tpu.Shell.Installer.Message;
using Xunit;

namespace DRAVEVIO.Robotics.Tpu.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// An update folder holding install.sh, which writes its arguments, one a line, to
        /// args.txt in its working folder and exits with exitCode.
        /// </summary>
        internal static string CreateUpdateFolder(int exitCode)
        {
            string folder = TestEnvironment.NewFolder();
            string script = Path.Combine(folder, "install.sh");
            // The script writes to a relative path, so args.txt ends up in whatever working folder
            // the installer starts it in.
            File.WriteAllText(script, $"#!/bin/sh\nprintf '%s\\n' \"$@\" > args.txt\nexit {exitCode}\n");
            // Without the execute bit the installer could not start the script directly.
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return folder;
        }

        private static async Task<(int ExitCode, List<InstallerMessage> Messages)> RunInstaller(params string[] args)
        {
            // The server is created before the installer starts, because the installer connects to
            // the pipe named in the shared test settings.
            using var server = new NamedPipeServerStream(SettingsManager.Settings.PipeName, PipeDirection.In);
            var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "DRAVEVIO.Robotics.Tpu.Shell.Installer"));
            foreach (string arg in args)
                startInfo.ArgumentList.Add(arg);
            using Process installer = Process.Start(startInfo);

            // WaitAsync throws TimeoutException after 30 seconds, so a test fails rather than
            // hangs if the installer never connects.
            await server.WaitForConnectionAsync().WaitAsync(TimeSpan.FromSeconds(30));
            var messages = new List<InstallerMessage>();
            using var reader = new StreamReader(server);
            string line;
            // ReadLineAsync returns null only once the installer closes the pipe, so this loop
            // ends after its last message.
            while ((line = await reader.ReadLineAsync()) != null)
                messages.Add(JsonSerializer.Deserialize<InstallerMessage>(line));
            await installer.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(30));
            return (installer.ExitCode, messages);
        }

        [Fact]
        public async Task InstallationFileRunsWithTheUpdatesParametersAndItsResultIsReported()
        {
            string folder = CreateUpdateFolder(0);
            // The parameters go in as a single argument; the installer has to split them itself
            // and keep the quoted "quiet run" as one value.
            var (exitCode, messages) = await RunInstaller("-installationFile", "install.sh", "-updateFolder", folder, "-parameters", "-mode \"quiet run\" -x 1");

            Assert.Equal(0, exitCode);
            // args.txt is read from the update folder, so this also checks that the script ran
            // with that folder as its working folder.
            Assert.Equal(new[] { "-mode", "quiet run", "-x", "1" }, File.ReadAllLines(Path.Combine(folder, "args.txt")));
            Assert.Equal(new[] { MessageType.Begin, MessageType.Step, MessageType.Success }, messages.ConvertAll(m => m.Type));
            Assert.Equal("Installing install.sh", messages[0].Message);
        }

        [Fact]
        public async Task FailuresAreReportedWithTheirReasonAndANonZeroExitCode()
        {
            var (exitCode, messages) = await RunInstaller("-installationFile", "install.sh", "-updateFolder", CreateUpdateFolder(3));
            Assert.Equal(3, exitCode);
            // The messages are compared through ToString, so type and text are checked together
            // without relying on InstallerMessage's equality.
            Assert.Equal(new InstallerMessage(MessageType.Error, "install.sh failed with exit code 3").ToString(), messages[^1].ToString());

            (exitCode, messages) = await RunInstaller("-removePackage", "DRAVEVIORobotics.FlexPendant");
            // Removing a package here fails with exit code 1, after a Begin and a single Error
            // message.
            Assert.Equal(1, exitCode);
            Assert.Equal(new[] { MessageType.Begin, MessageType.Error }, messages.ConvertAll(m => m.Type));

            (exitCode, messages) = await RunInstaller("-installationFile", "missing.sh", "-updateFolder", TestEnvironment.NewFolder());
            Assert.NotEqual(0, exitCode);
            Assert.Equal(MessageType.Error, messages[^1].Type);
        }
    }
}
