namespace DRAVEVIO.Robotics.Tpu.Logging.Core
{
    using System;
    using Serilog;
    using Serilog.Configuration;
    using Serilog.Events;
    using System.Diagnostics;

    /// <summary>
    /// Extends Serilog configuration to write event to the output stream as a UDP message
    /// </summary>
    public static class UdpSinkExtensions
    {
        /// <summary>
        /// Configuration extension method to write log events to a UDP output stream
        /// </summary>
        /// <param name="loggerConfiguration">Original configuration update</param>
        /// <param name="port">The port number at the host for the UDP messages</param>
        /// <param name="address">The address of the log message recipient</param>
        /// <param name="restrictedToMinimumLevel">Loglevel to be used</param>
        /// <param name="formatProvider">Optional format provider to be used</param>
        /// <param name="outputTemplate">Message template to be used</param>
        /// <returns>Updated configuration with UDP log sink </returns>
        public static LoggerConfiguration Udp(
            this LoggerSinkConfiguration loggerConfiguration,
            int port, 
            string address, 
            string outputTemplate, 
            LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose, 
            IFormatProvider? formatProvider = null
            )
        {
            if (loggerConfiguration is null)
            {
                throw new ArgumentNullException(nameof(loggerConfiguration));
            }

            // Any exception from building the formatter or UdpSink is caught, so logger
            // configuration continues without UDP output.
            try
            {
                var formatter = new Serilog.Formatting.Display.MessageTemplateTextFormatter(outputTemplate, formatProvider);
                return loggerConfiguration.Sink(new UdpSink(address, port, formatter), restrictedToMinimumLevel);
            }
            catch (Exception ex)
            {
                // The error goes to Serilog's SelfLog, which writes only when enabled, and also to
                // Trace so it can still be seen.
                Serilog.Debugging.SelfLog.WriteLine("Unable to create UDP sink: {0}", ex);
                Trace.WriteLine("Unable to create UDP sink: " + ex.Message);
                // A NullSink limited to Fatal is registered so a configuration is still returned
                // for chaining; whatever reaches it is dropped.
                return loggerConfiguration.Sink(new NullSink(), LogEventLevel.Fatal);
            }
        }
    }
}
