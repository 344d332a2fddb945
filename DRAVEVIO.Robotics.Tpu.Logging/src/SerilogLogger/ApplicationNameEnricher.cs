/*
 * Attaches an Application property to each Serilog event, holding the name given at construction,
 * so output templates such as {Application} can show which program logged the event.
 */
using System;
using Serilog.Core;
using Serilog.Events;

namespace DRAVEVIO.Robotics.Tpu.Logging.SerilogLogger
{
    public class ApplicationNameEnricher : ILogEventEnricher
    {
        private const string _applicationPropertyName = "Application";
        private readonly string _applicationName;

        public ApplicationNameEnricher(string applicationName)
        {
            _applicationName = applicationName;
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (logEvent == null) throw new ArgumentNullException(nameof(logEvent));
            if (propertyFactory == null) throw new ArgumentNullException(nameof(propertyFactory));

            var property = propertyFactory.CreateProperty(_applicationPropertyName, _applicationName);
            // Because the property is added only if absent, a value already set on the event keeps
            // priority over this one.
            logEvent.AddPropertyIfAbsent(property);
        }
    }
}
