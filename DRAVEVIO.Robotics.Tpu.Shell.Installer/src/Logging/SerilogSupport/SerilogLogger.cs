/*
 * Adapts the installer's own logging interface to a Serilog logger, mapping each level through
 * Convert before it reaches Serilog. The public constructor builds the root logger from a
 * configuration, while ForContext wraps a Serilog child logger in a new instance through the
 * private constructor. Dispose releases the wrapped logger once, if that logger is disposable.
 */
using System;
using DRAVEVIO.Robotics.Tpu.Shell.Installer.Logging.Abstractions;
using Serilog;
using ILogger = DRAVEVIO.Robotics.Tpu.Shell.Installer.Logging.Abstractions.ILogger;

namespace DRAVEVIO.Robotics.Tpu.Shell.Installer.Logging.SerilogSupport
{

    /// <summary>
    /// Serilog outputter for our logging abstractions
    /// </summary>
    public class SerilogLogger : ILogger, IDisposable
    {
        private readonly global::Serilog.ILogger _logger;
        private bool disposed = false;

        private SerilogLogger(global::Serilog.Core.Logger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Initialize a new Serilog logger
        /// </summary>
        /// <param name="configuration">Configuration for the Serilog logger</param>
        public SerilogLogger(LoggerConfiguration configuration)
        {
            // Fails before CreateLogger is called, so no half-built logger is ever wrapped.
            ArgumentNullException.ThrowIfNull(configuration, nameof(configuration));
            _logger = configuration.CreateLogger();
        }

        /// <inheritdoc/>
        public ILogger ForContext<T>()
        {
            // Serilog's generic ForContext tags events with SourceContext set to the type's name,
            // the same property the string overload sets.
            return new SerilogLogger((global::Serilog.Core.Logger)_logger.ForContext<T>());
        }

        /// <inheritdoc/>
        public ILogger ForContext(string context)
        {
            // Lets callers give a context as free text, so their events group under that name just
            // as typed contexts do.
            return new SerilogLogger((global::Serilog.Core.Logger)_logger.ForContext("SourceContext", context));
        }

        /// <inheritdoc/>
        public bool IsEnabled(Abstractions.LogLevel level)
        {
            return _logger.IsEnabled(level.Convert());
        }

        /// <inheritdoc/>
        public void Write(Abstractions.LogLevel level, string message)
        {
            // The message still goes through Serilog as a message template, so braces in it are
            // read as property placeholders.
            _logger.Write(level.Convert(), messageTemplate: message);
        }

        /// <inheritdoc/>
        public void Write(Abstractions.LogLevel level, string message, params object[] propertyValues)
        {
            _logger.Write(level.Convert(), message, propertyValues);
        }

        /// <inheritdoc/>
        public void Write(Abstractions.LogLevel level, Exception exception, string message)
        {
            _logger.Write(level.Convert(), exception, message);
        }

        /// <inheritdoc/>
        public void Write(Abstractions.LogLevel level, Exception exception, string message, params object[] propertyValues)
        {
            _logger.Write(level.Convert(), exception, message, propertyValues);
        }

        /// <summary>
        /// Dispose the logger
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);            
        }

        /// <summary>
        /// Dispose the unmanaged resources
        /// </summary>
        /// <param name="disposing">True if should dispose managed resources as well</param>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against repeated calls, so the wrapped logger is disposed at most once.
            if (!disposed)
            {
                if (disposing)
                {
                    (_logger as IDisposable)?.Dispose();
                }

                // Set even when disposing is false, so any later call does nothing.
                disposed = true;
            }
        }
    }
}
