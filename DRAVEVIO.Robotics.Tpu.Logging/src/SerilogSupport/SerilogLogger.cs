/*
 * Adapts the library's own logger interface onto Serilog, forwarding every write and level check
 * to an inner Serilog logger after converting the level with Convert. The public constructor
 * builds that inner logger from a configuration. The ForContext calls wrap Serilog's enriched
 * child logger in a new instance through the private constructor. Disposal disposes the inner
 * logger once.
 */
using DRAVEVIO.Robotics.Tpu.Logging.Abstractions;
using Serilog;
using System;
using ILogger = DRAVEVIO.Robotics.Tpu.Logging.Abstractions.ILogger;

namespace DRAVEVIO.Robotics.Tpu.Logging.SerilogSupport
{
    /// <summary>
    /// Serilog implementation of ILogger
    /// </summary>
    public class SerilogLogger : ILogger, IDisposable
    {
        /// <summary>
        /// Inner Serilog logger instance
        /// </summary>
        private readonly Serilog.ILogger _logger;

        private bool disposed = false;

        /// <summary>
        /// Create logger based on an existing serilog logger
        /// </summary>
        /// <param name="logger"></param>
        private SerilogLogger(Serilog.Core.Logger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Create new logger
        /// </summary>
        /// <param name="configuration"></param>
        public SerilogLogger(LoggerConfiguration configuration)
        {
            // A null configuration throws ArgumentNullException here instead of failing later
            // inside CreateLogger.
            ArgumentNullException.ThrowIfNull(configuration, nameof(configuration));
            _logger = configuration.CreateLogger();
        }
        
        /// <inheritdoc/>
        public ILogger ForContext<T>()
        {
            // The child carries Serilog's SourceContext property, set from T, and the new wrapper
            // has its own disposed flag.
            return new SerilogLogger((Serilog.Core.Logger)_logger.ForContext<T>());
        }
        /// <inheritdoc/>
        public ILogger ForContext(string context)
        {
            // Sets the same SourceContext property that ForContext<T> uses, so a plain string can
            // stand in for a type name.
            return new SerilogLogger((Serilog.Core.Logger)_logger.ForContext("SourceContext", context));
        }
        /// <inheritdoc/>
        public bool IsEnabled(LogLevel level)
        {
            return _logger.IsEnabled(level.Convert());
        }
        /// <inheritdoc/>
        public void Write(LogLevel level, string message)
        {
            _logger.Write(level.Convert(), message);
        }
        /// <inheritdoc/>
        public void Write(LogLevel level, string message, params object[] propertyValues)
        {
            _logger.Write(level.Convert(), message, propertyValues);
        }
        /// <inheritdoc/>
        public void Write(LogLevel level, Exception exception, string message)
        {
            _logger.Write(level.Convert(), exception, message);
        }
        /// <inheritdoc/>
        public void Write(LogLevel level, Exception exception, string message, params object[] propertyValues)
        {
            _logger.Write(level.Convert(), exception, message, propertyValues);
        }

        /// <summary>
        /// Disposes inner logger
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing, so the inner logger is disposed at
            // most once.
            if (!disposed)
            {
                // The as-cast skips disposal when the inner logger is not disposable; Serilog's
                // Logger is disposable, and disposing it disposes its sinks.
                if (disposing)
                {
                    // Dispose managed resources here
                    (_logger as IDisposable)?.Dispose();
                }

                disposed = true;
            }
        }
    }
}
