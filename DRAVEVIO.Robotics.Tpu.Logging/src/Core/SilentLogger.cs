using DRAVEVIO.Robotics.Tpu.Logging.Abstractions;
using System;

namespace DRAVEVIO.Robotics.Tpu.Logging.Core
{
    /// <summary>
    /// This logger does not write anything anywhere
    /// </summary>
    internal class SilentLogger : ILogger
    {
        /// <summary>
        /// Create a contextual logger containing the specified source context T.
        /// </summary>
        /// <typeparam name="T">Type context to attach to the logger.</typeparam>
        /// <returns>A contextual logger.</returns>
        public ILogger ForContext<T>() => this;

        /// <summary>
        /// Create a contextual logger containing the specified source context ''context''.
        /// </summary>
        /// <param name="property">Context value to attach to the logger.</param>
        /// <returns>A contextual logger.</returns>
        public ILogger ForContext(string property) => this;

        /// <summary>
        /// The logger is never enabled
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public bool IsEnabled(LogLevel level) => false;
        /// <summary>
        /// No action
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        public void Write(LogLevel level, string message)
        {
        }
        /// <summary>
        /// No action
        /// </summary>
        /// <param name="level"></param>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        public void Write(LogLevel level, Exception exception, string message)
        {
        }

        /// <summary>
        /// No action
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <param name="propertyValues"></param>
        public void Write(LogLevel level, string message, params object[] propertyValues)
        {
        }

        /// <summary>
        /// No action
        /// </summary>
        /// <param name="level"></param>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        /// <param name="propertyValues"></param>
        public void Write(LogLevel level, Exception exception, string message, params object[] propertyValues)
        {
        }
    }
}
