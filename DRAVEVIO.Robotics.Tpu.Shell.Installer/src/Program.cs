/*
 * Reads the command line as flag/value pairs and removes a package when one is named, otherwise
 * installs. It runs the matching external program to its end and reports each stage to the shell
 * as queued pipe messages. The logger is set up before anything else, so a failure at any step is
 * logged. The pipe is stopped in the finally block whatever the outcome, after the exit code has
 * been chosen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.Tpu.Common;
using DRAVEVIO.Robotics.Tpu.Logging.Core;
using DRAVEVIO.Robotics.Tpu.Logging.SerilogSupport;
using DRAVEVIO.Robotics.Tpu.Shell.Installer.Message;

namespace DRAVEVIO.Robotics.Tpu.Shell.Installer
{
    /// <summary>
    /// Carries out one install or removal for the shell, reporting to it over the settings' pipe:
    ///   -installationFile FILE -updateFolder FOLDER [-parameters "TEXT"]
    ///   -removePackage NAME
    /// Exits with 0 on success.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            using var logger = new SerilogLogger(SerilogUtil.CreateLogConfiguration("Installer", AppContext.BaseDirectory, DeviceHelper.IsRunOnTpu));
            Log.Logger = logger;
            using var messages = new PipeMessageService(SettingsManager.Settings.PipeName);
            // Stays 1 unless a path below sets it, so an exception before any result still exits
            // as a failure.
            int exitCode = 1;
            try
            {
                await messages.Start().ConfigureAwait(false);
                var arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Arguments are taken two at a time and an unpaired last one is ignored. The
                // leading '-' is optional and names ignore case, and a repeated name keeps its
                // last value, e.g. "-removePackage A -REMOVEPACKAGE B" removes B.
                for (int i = 0; i + 1 < args.Length; i += 2)
                {
                    arguments[args[i].TrimStart('-')] = args[i + 1];
                }

                // Removal is checked first, so the install flags are ignored when both kinds are
                // given.
                if (arguments.TryGetValue("removePackage", out string package))
                {
                    messages.Enqueue(MessageType.Begin, $"Removing {package}");
                    exitCode = OperatingSystem.IsWindows()
                        ? Run(messages, "powershell.exe", $"-NoProfile -NonInteractive -Command \"Get-AppxPackage -Name '{package}' | Remove-AppxPackage\"", null)
                        : Fail(messages, "Removing an app package needs Windows");
                }
                else if (arguments.TryGetValue("installationFile", out string file) && arguments.TryGetValue("updateFolder", out string folder))
                {
                    messages.Enqueue(MessageType.Begin, $"Installing {file}");
                    // The installer is started from the update folder, which is also its working
                    // directory. The parameters default to none.
                    exitCode = Run(messages, Path.Combine(folder, file), arguments.GetValueOrDefault("parameters", string.Empty), folder);
                }
                else
                {
                    exitCode = Fail(messages, "Usage: -installationFile FILE -updateFolder FOLDER [-parameters TEXT] | -removePackage NAME");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Installer failed");
                // The exception's message goes to the shell as the error, and the exit code is 1.
                exitCode = Fail(messages, e.Message);
            }
            finally
            {
                await messages.StopAsync().ConfigureAwait(false);
            }
            return exitCode;
        }

        /// <summary>
        /// Runs a program to its end; its exit code is the result.
        /// </summary>
        private static int Run(PipeMessageService messages, string fileName, string arguments, string workingDirectory)
        {
            messages.Enqueue(MessageType.Step, $"Running {fileName} {arguments}");
            // With UseShellExecute false the file is started directly. A null working directory
            // becomes empty, which leaves the current directory in place.
            var startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, WorkingDirectory = workingDirectory ?? string.Empty };
            using Process process = Process.Start(startInfo);
            process.WaitForExit();
            // A failing program's own exit code is passed on, e.g. 1603 from the program makes
            // this process exit with 1603.
            if (process.ExitCode != 0)
                return Fail(messages, $"{Path.GetFileName(fileName)} failed with exit code {process.ExitCode}", process.ExitCode);

            Log.Information($"{fileName} succeeded");
            messages.Enqueue(MessageType.Success, $"{Path.GetFileName(fileName)} succeeded");
            return 0;
        }

        private static int Fail(PipeMessageService messages, string reason, int exitCode = 1)
        {
            Log.Error(reason);
            messages.Enqueue(MessageType.Error, reason);
            return exitCode;
        }
    }
}
