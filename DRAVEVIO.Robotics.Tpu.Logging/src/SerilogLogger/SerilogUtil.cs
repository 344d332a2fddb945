/*
 * Builds the Serilog configuration for a program, choosing the setup by whether it runs on the
 * device. Off the device, the code sets up a rolling local file and a UDP copy of each event. On
 * the device, sinks and levels come from a per-application JSON file. Both paths number events and
 * stamp them with a fixed-width application name.
 */
using System;
using System.IO;
using System.Text;
using DRAVEVIO.Robotics.Tpu.Logging.Core;
using DRAVEVIO.Robotics.Tpu.Logging.SerilogSupport;
using Microsoft.Extensions.Configuration;
using Serilog;

namespace DRAVEVIO.Robotics.Tpu.Logging.SerilogLogger
{
    public static class SerilogUtil
    {
        /// <summary>
        /// Width of the Application value, so that names take equal space in log lines.
        /// </summary>
        private const int applicationNameLength = 13;

        /// <summary>
        /// ONLY NEEDED AS LONG AS THE LOG FILE ISN'T UPDATED UNLESS CLOSED OR BUFFER IS FULL 
        /// </summary>
        private static void CreateFileNoBuffering(string content, string fileName)
        {
            var encodedText = Encoding.UTF8.GetBytes(content);

            try
            {
                // WriteThrough asks the OS to push writes to disk rather than hold them in cache,
                // and File.Create replaces any existing file.
                using (var sourceStream = File.Create(
                           fileName,
                           4096,
                           FileOptions.WriteThrough))
#pragma warning disable CA2022
                    sourceStream.Write(encodedText, 0, encodedText.Length);
#pragma warning restore CA2022
            }
            catch (Exception e)
            {
                Core.Log.Error(e, "Error creating file " + fileName);
                // The error is logged and then rethrown, so callers still see the failure.
                throw;
            }
        }

        public static LoggerConfiguration CreateLogConfiguration(string applicationName, string basePath,
            bool isRunningOnDevice)
        {
            string app = applicationName;

            // Names over 13 chars are cut and shorter ones are padded with dashes:
            // "ControllerService" becomes "ControllerSer" and "Robot" becomes "Robot--------".
            // Null or blank names pass through unchanged.
            if (!string.IsNullOrWhiteSpace(app))
            {
                if (app.Length > applicationNameLength)
                {
                    app = app.Substring(0, applicationNameLength);
                }
                else if (app.Length < applicationNameLength)
                {
                    app = app.PadRight(applicationNameLength, '-');
                }
            }

            if (!isRunningOnDevice)
            {
                // The file name uses the unpadded name. %FPROOT% is expanded from the environment,
                // and if it is unset the text stays literal.
                var fullFileName = Environment.ExpandEnvironmentVariables("%FPROOT%/Logs/" + applicationName +
                                                                          ".Dev_.log");

                // The file rolls daily or at 1,000,000 bytes and keeps 5 files. Every event also
                // goes to UDP port 9998 on the local host.
                return new LoggerConfiguration()
                    .MinimumLevel.Verbose()
                    .WriteTo.File(fullFileName, restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose
                                                                          , outputTemplate:
                                                                          "{Seq}|{Timestamp:yyyy-MM-dd HH:mm:ss.fff}| {Level:u3} {SourceContext}|{Message:l} {NewLine}{Exception}", rollOnFileSizeLimit: true
                                                                          , fileSizeLimitBytes: 1_000_000
                                                                          , rollingInterval: RollingInterval.Day
                                                                          , retainedFileCountLimit: 5
                                                                      ).Enrich.WithSequenceNumber().WriteTo.Udp(9998, "127.0.0.1", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} | " +
                                                                                                                                   "{Application} | {Level:u3} {SourceContext}| " +
                                                                                                                                   "{Message:l} {NewLine}{Exception}"
                                                                          , restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose
                    ).Enrich.
                    With(new ApplicationNameEnricher(app));
            }
            else
            {
                // The JSON file is not optional, so a missing file makes Build throw.
                // reloadOnChange lets the configuration reload when the file changes.
                var configurationRoot = new ConfigurationBuilder()
                    .SetBasePath(basePath)
                    .AddJsonFile(
                        "DRAVEVIO.Robotics.Tpu.Shell." + applicationName + ".json", optional: false,
                        reloadOnChange: true).Build();
                return new LoggerConfiguration()
                    .Enrich.WithSequenceNumber()
                    .Enrich.With(new ApplicationNameEnricher(app))
                    .ReadFrom.Configuration(configurationRoot);
            }
        }
    }
}
