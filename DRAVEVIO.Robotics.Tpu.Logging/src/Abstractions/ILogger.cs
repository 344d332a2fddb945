namespace DRAVEVIO.Robotics.Tpu.Logging.Abstractions
{
    using System;

    /// <summary>
    /// Interface for creating and writing structured log events.
    /// </summary>
    /// <remarks>
    /// The following primitive value types are supported as message property values: 
    /// Boolean, Char, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Decimal, 
    /// and DateTimeOffset, and strings. Enumeration values are allowed, along with null.
    /// All other types will be converted to a string using <code>ToString()</code>.
    /// </remarks>
    public interface ILogger
    {
        /// <summary>
        /// Create a contextual logger containing the specified source context T.
        /// </summary>
        /// <typeparam name="T">Type context to attach to the logger.</typeparam>
        /// <returns>A contextual logger.</returns>
        ILogger ForContext<T>();

        /// <summary>
        /// Create a contextual logger containing the specified source context ''context''.
        /// </summary>
        /// <param name="context">Context value to attach to the logger.</param>
        /// <returns>A contextual logger.</returns>
        ILogger ForContext(string context);

        /// <summary>
        /// Indicate whether or not logging is enabled at the specified level.
        /// </summary>
        /// <param name="level">The level to test for.</param>
        /// <returns>True if &lt;=level, false otherwise.</returns>
        bool IsEnabled(LogLevel level);

        /// <summary>
        /// Write a message with an associated log level.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        void Write(LogLevel level, string message);

        /// <summary>
        /// Write a message with an associated log level and exception.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        void Write(LogLevel level, Exception exception, string message);

        /// <summary>
        /// Write a message with an associated Verbose level.
        /// </summary>
        /// <param name="message"></param>
        public void Verbose(string message) => Write(LogLevel.Verbose, message);

        /// <summary>
        /// Write a message with an associated Verbose level and exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public void Verbose(Exception exception, string message) => Write(LogLevel.Verbose, exception, message);

        /// <summary>
        /// Write a message with an associated Debug level.
        /// </summary>
        /// <param name="message"></param>
        public void Debug(string message) => Write(LogLevel.Debug, message);

        /// <summary>
        /// Write a message with an associated Debug level and exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public void Debug(Exception exception, string message) => Write(LogLevel.Debug, exception, message);

        /// <summary>
        /// Write a message with an associated Information level.
        /// </summary>
        /// <param name="message"></param>
        public void Information(string message) => Write(LogLevel.Information, message);

        /// <summary>
        /// Write a message with an associated Information level and exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public void Information(Exception exception, string message) => Write(LogLevel.Information, exception, message);

        /// <summary>
        /// Write a message with an associated Warning level.
        /// </summary>
        /// <param name="message"></param>
        public void Warning(string message) => Write(LogLevel.Warning, message);

        /// <summary>
        /// Write a message with an associated Warning level and exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public void Warning(Exception exception, string message) => Write(LogLevel.Warning, exception, message);

        /// <summary>
        /// Write a message with an associated Error level.
        /// </summary>
        /// <param name="message"></param>
        public void Error(string message) => Write(LogLevel.Error, message);

        /// <summary>
        /// Write a message with an associated Error level and exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public void Error(Exception exception, string message) => Write(LogLevel.Error, exception, message);

        /// <summary>
        /// Write an exception with an associated Error level and message.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public void Exception(Exception exception, string message) => Write(LogLevel.Error, exception, message);
    }
}
