namespace DRAVEVIO.Robotics.Tpu.Logging.SerilogSupport
{
    using System;
    using Microsoft.Extensions.Configuration;
    using Serilog;
    using Serilog.Events;
    using System.Text;
    using System.IO;
    using Core;

    /// <summary>
    /// Miscellaneous Serilog utilities.
    /// </summary>
    public static class SerilogUtil
    {
        /// <summary>
        /// Fixed width the Application property is brought to, which keeps the pipe-separated UDP
        /// columns aligned across applications.
        /// </summary>
        const int applicationNameLength = 13;


        static void CreateFileNoBuffering(string content, string fileName)
        {
            var encodedText = Encoding.UTF8.GetBytes(content);
            try
            {
                using var sourceStream = File.Create(fileName, 4096, FileOptions.WriteThrough);
                sourceStream.Write(encodedText, 0, encodedText.Length);
            }
            catch (Exception e)
            {
                Core.Log.Error(e, $"Error creating file {fileName}");
                throw;
            }
        }

        /// <summary>
        /// Create a Serilog logger configuration.
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="applicationName"></param>
        /// <param name="isRunningOnDevice"></param>
        /// <returns></returns>
        public static LoggerConfiguration CreateLogConfiguration(string applicationName, string basePath, bool isRunningOnDevice)
        {
            string paddedName = applicationName;
            // Null or whitespace names are passed through as they are. Otherwise "tphost" (6
            // chars) becomes "tphost-------" (13 chars), and a 20-character name is cut to its
            // first 13.
            if (!string.IsNullOrWhiteSpace(paddedName))
            {
                if (paddedName.Length > applicationNameLength)
                {
                    paddedName = paddedName.Substring(0, applicationNameLength);
                }
                else if (paddedName.Length < applicationNameLength)
                {
                    paddedName = paddedName.PadRight(applicationNameLength, '-');
                }
            }
            if (!isRunningOnDevice)
            {
                // The unpadded name is used for the file, so file names carry the full application
                // name.
                string lFilePath = Environment.ExpandEnvironmentVariables($"%FPROOT%/Logs/{applicationName}.Dev_.log");   // e.g. tphost.Dev_20220610.log
                // Workstation setup: everything from Verbose up goes to a daily rolling file of at
                // most 1 MB per file with five files kept, and to UDP port 9998 on the loopback
                // address.
                return new LoggerConfiguration()
                    .MinimumLevel.Verbose() // 1 - Trace
                    .WriteTo.File(lFilePath,
                        LogEventLevel.Verbose, // display more detail
                        "{Seq}|{Timestamp:yyyy-MM-dd HH:mm:ss.fff}| {Level:u3} {SourceContext}|{Message:l} {NewLine}{Exception}", // do not show App name in the log, as this is the sink to a file, which includes the start of its filename of the App name.
                        fileSizeLimitBytes: 1000000, // rollover at 1MB
                        shared: false,
                        rollingInterval: RollingInterval.Day,
                        rollOnFileSizeLimit: true,  // log when development troubleshooting (> operatiion mode) is expected to reach long time runs.  Will create multiple files  (tphost.Dev_20220610_001.log, tphost.Dev_20220610_002.log).
                        retainedFileCountLimit: 5) // keep some history (depending on fs size)
                    .WriteTo.Udp(9998, "127.0.0.1", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} | {Application} | {Level:u3} {SourceContext}| {Message:l} {NewLine}{Exception}")
                    .Enrich.WithSequenceNumber()
                    .Enrich.With(new ApplicationNameEnricher(paddedName));
            }
            else
            {
                // On the device the JSON file is required: if it is missing from basePath, Build
                // throws. The configuration watches the file for changes.
                IConfigurationRoot lConfig = new ConfigurationBuilder()
                    .SetBasePath(basePath)
                    .AddJsonFile($"DRAVEVIO.Robotics.Tpu.Shell.{applicationName}.json", optional: false, reloadOnChange: true)
                    .Build();

                // Sequence number and application name are set in code, so they are present
                // whatever the JSON declares; sinks, levels and further enrichers come from the
                // file.
                return new LoggerConfiguration()
                    .Enrich.WithSequenceNumber()
                    .Enrich.With(new ApplicationNameEnricher(paddedName))
                    .ReadFrom.Configuration(lConfig);
            }
        }
    }
}
