namespace DRAVEVIO.Robotics.Tpu.Logging.SerilogSupport
{
    using Serilog.Core;
    using Serilog.Events;
    using System;


    /// <summary>
    /// Enricher that introduces an application property, corresponding to the TPU process name.
    /// </summary>
    public class ApplicationNameEnricher : ILogEventEnricher
    {
        /// <summary>
        /// Kept exactly as passed in; SerilogUtil passes the name already padded or cut to a fixed
        /// width.
        /// </summary>
        readonly string _applicationName;

        /// <summary>
        /// Output templates refer to this as {Application}; renaming it leaves that field empty in
        /// the UDP output.
        /// </summary>
        const string _applicationPropertyName = "Application";

        /// <summary>
        /// Create an ApplicationName enricher instance.
        /// </summary>
        /// <param name="applicationName"></param>
        public ApplicationNameEnricher(string applicationName)
        {
            _applicationName = applicationName;
        }

        /// <summary>
        /// Enrich a log event with the application name property.
        /// </summary>
        /// <param name="logEvent"></param>
        /// <param name="propertyFactory"></param>
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (logEvent == null) throw new ArgumentNullException(nameof(logEvent));
            if (propertyFactory == null) throw new ArgumentNullException(nameof(propertyFactory));

            // AddPropertyIfAbsent keeps an Application property already present on the event
            // instead of overwriting it.
            LogEventProperty property = propertyFactory.CreateProperty(_applicationPropertyName, _applicationName);
            logEvent.AddPropertyIfAbsent(property);
        }
    }
}
