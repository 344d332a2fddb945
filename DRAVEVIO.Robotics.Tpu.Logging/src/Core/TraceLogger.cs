/*
 * Writes log messages to the diagnostic trace output when their level is at or above the level
 * fixed at construction. Each Write overload checks IsEnabled first; the exception overloads write
 * the exception's message on its own line before a prefixed message line.
 */
namespace DRAVEVIO.Robotics.Tpu.Logging.Core
{
    using System;
    using System.Diagnostics;

    using Abstractions;
    using System.Globalization;

    /// <summary>
    /// Logger that writes messages to the diagnostic trace output.
    /// </summary>
    public class TraceLogger : ILogger
    {
        private LogLevel _level;

        public TraceLogger(LogLevel level)
        {
            _level = level;
        }

        /// <summary>
        /// Context is ignored, so every contextual logger is this same instance.
        /// </summary>
        public ILogger ForContext<T>() => this;
        public ILogger ForContext(string context) => this;

        public bool IsEnabled(LogLevel level)
        {
            // Goes by LogLevel order: with _level Warning (3), Error (4) passes and Debug (1) is
            // dropped, and None (6) lets only None through.
            return _level <= level;
        }

        public void Write(LogLevel level, string message)
        {
            if (IsEnabled(level))
            {
                Trace.WriteLine(message);
            }
        }

        public void Write(LogLevel level, Exception exception, string message)
        {
            if (IsEnabled(level))
            {
                if (exception != null)
                {
                    Trace.WriteLine($"Exception: {exception.Message}");
                }
                Trace.WriteLine($"Message: {message}");
            }
        }

        public void Write(LogLevel level, string message, params object[] propertyValues)
        {
            if (IsEnabled(level))
            {
                // Placeholders such as {0} are filled from propertyValues using invariant culture,
                // whatever the machine's locale.
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, message, propertyValues));
            }
        }

        public void Write(LogLevel level, Exception exception, string message, params object[] propertyValues)
        {
            if (IsEnabled(level))
            {
                if (exception != null)
                {
                    Trace.WriteLine($"Exception: {exception.Message}");
                }
                Trace.WriteLine($"Message: {string.Format(CultureInfo.InvariantCulture, message, propertyValues)}");
            }
        }
    }
}
