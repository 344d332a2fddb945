namespace DRAVEVIO.Robotics.Tpu.Logging.Abstractions
{
    /// <summary>
    /// Logging levels.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Verbose level (lowest level)
        /// </summary>
        Verbose = 0,
        /// <summary>
        /// Debug level
        /// </summary>
        Debug = 1,
        /// <summary>
        /// Information level
        /// </summary>
        Information = 2,
        /// <summary>
        /// Warning level
        /// </summary>
        Warning = 3,
        /// <summary>
        /// Error level
        /// </summary>
        Error = 4,
        /// <summary>
        /// Critical level
        /// </summary>
        Critical = 5,
        /// <summary>
        /// Log off level (message level becomes logoff instead of a defined level)
        /// </summary>
        None = 6
    }
}
