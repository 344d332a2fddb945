namespace DRAVEVIO.Robotics.Tpu.Logging.SerilogSupport
{
    using System;
    using Serilog;
    using Serilog.Configuration;
    using Serilog.Events;
    using Abstractions;

    /// <summary>
    /// Miscellanous extensions to be used by the Serilog class.
    /// </summary>
    public static class SerilogExtensions
    {
        /// <summary>
        /// Convert the ILogger log level to a Serilog log event level.
        /// </summary>
        /// <param name="logLevel">ILogger log level.</param>
        /// <returns>Serilog log event level.</returns>
        public static LogEventLevel Convert(this LogLevel logLevel)
        {
            // Critical maps to Serilog's Fatal, the only level whose name differs. None and any
            // undefined value fall to Verbose, so such events are still emitted at the lowest
            // level rather than dropped.
            return logLevel switch
            {
                LogLevel.Verbose => LogEventLevel.Verbose,
                LogLevel.Debug => LogEventLevel.Debug,
                LogLevel.Information => LogEventLevel.Information,
                LogLevel.Warning => LogEventLevel.Warning,
                LogLevel.Error => LogEventLevel.Error,
                LogLevel.Critical => LogEventLevel.Fatal,
                _ => LogEventLevel.Verbose,
            };
        }

        /// <summary>
        /// Configure Serilog to enhance log messages with a sequence number, to uniquely
        /// identify log events.
        /// </summary>
        /// <param name="enrich">Serilog enrichment configuration builder.</param>
        /// <returns>A Serilog logger configuration.</returns>
        public static LoggerConfiguration WithSequenceNumber(this LoggerEnrichmentConfiguration enrich)
        {
            if (enrich == null) throw new ArgumentNullException(nameof(enrich));
            // With<T> creates a new SequenceNumberEnricher for each call, so every configured
            // logger keeps its own counter.
            return enrich.With<SequenceNumberEnricher>();
        }
    }
}
