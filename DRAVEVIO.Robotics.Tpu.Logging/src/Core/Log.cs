namespace DRAVEVIO.Robotics.Tpu.Logging.Core
{
    using System;
    using Abstractions;

    /// <summary>
    /// Static API for writing log events, under the assumption that there is only 1 
    /// logger in the system.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Starts as a silent logger so that calls made before a real logger is assigned are
        /// discarded instead of failing on null. The level helpers below go through ILogger's
        /// default members, which end in Write with a LogLevel; Exception writes at Error level.
        /// </summary>
        private static ILogger _logger = new SilentLogger();

        /// <summary>
        /// The logger instance used by the static API.
        /// </summary>
        public static ILogger Logger
        {
            // Callers that keep this value or a ForContext result stay bound to that instance even
            // after Logger is replaced; the static write methods always read the current one.
            get => _logger;
            // Null is rejected, so every static method can call _logger without a null check.
            set => _logger = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Causes Log to release resources and handles.
        /// </summary>
        public static void Dispose()
        {
            // Loggers that do not implement IDisposable, such as the initial silent one, are left
            // untouched. The field keeps its value afterwards.
            if (_logger is not IDisposable disposable) return;
            disposable.Dispose();
        }

        /// <summary>
        /// Create a contextual logger containing the specified source context T.
        /// </summary>
        /// <typeparam name="T">Type context to attach to the logger.</typeparam>
        /// <returns>A contextual logger.</returns>
        public static ILogger ForContext<T>() => _logger.ForContext<T>();

        /// <summary>
        /// Create a contextual logger containing the specified source context ''context''.
        /// </summary>
        /// <param name="context">Context value to attach to the logger.</param>
        /// <returns>A contextual logger.</returns>
        public static ILogger ForContext(string context) => _logger.ForContext(context);

        /// <summary>
        /// Write a message with an associated log level.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        public static void Write(LogLevel level, string message) => _logger.Write(level, message);

        /// <summary>
        /// Write a message with an associated log level and exception.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public static void Write(LogLevel level, Exception exception, string message) => _logger.Write(level, exception, message);

        /// <summary>
        /// Write a message with an associated Verbose level.
        /// </summary>
        /// <param name="message"></param>
        public static void Verbose(string message) => _logger.Verbose(message);

        /// <summary>
        /// Write a message with an associated Verbose level and exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public static void Verbose(Exception exception, string message) => _logger.Verbose(exception, message);

        /// <summary>
        /// Write a message with an associated Information level.
        /// </summary>
        /// <param name="message"></param>
        public static void Information(string message) => _logger.Information(message);

        /// <summary>
        /// Write a message with an associated Information level and exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public static void Information(Exception exception, string message) => _logger.Information(exception, message);

        /// <summary>
        /// Write a message with an associated Debug level.
        /// </summary>
        /// <param name="message"></param>
        public static void Debug(string message) => _logger.Debug(message);

        /// <summary>
        /// Write a message with an associated Debug level and exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public static void Debug(Exception exception, string message) => _logger.Debug(exception, message);

        /// <summary>
        /// Write a message with an associated Warning level.
        /// </summary>
        /// <param name="message"></param>
        public static void Warning(string message) => _logger.Warning(message);

        /// <summary>
        /// Write a message with an associated Warning level and exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public static void Warning(Exception exception, string message) => _logger.Warning(exception, message);

        /// <summary>
        /// Write a message with an associated Error level.
        /// </summary>
        /// <param name="message"></param>
        public static void Error(string message) => _logger.Error(message);

        /// <summary>
        /// Write a message with an associated Error level and exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public static void Error(Exception exception, string message) => _logger.Error(exception, message);

        /// <summary>
        /// Write an exception with an associated Error level and message.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public static void Exception(Exception exception, string message) => _logger.Exception(exception, message);
    }
}
