namespace DRAVEVIO.Robotics.Tpu.Logging.SerilogSupport
{
    using System;
    using Serilog.Core;
    using Serilog.Events;

    /// <summary>
    /// Enricher that introduces a property identifying the sequence of a logged event.
    /// </summary>
    public class SequenceNumberEnricher : ILogEventEnricher
    {
        const string _sequenceNumberPropertyName = "Seq";
        readonly object _sequenceLock = new object();
        uint _sequenceNumber = 0;

        /// <summary>
        /// Enrich a log event with the message sequence number property.
        /// </summary>
        /// <param name="logEvent"></param>
        /// <param name="propertyFactory"></param>
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            ArgumentNullException.ThrowIfNull(logEvent, nameof(logEvent));
            ArgumentNullException.ThrowIfNull(propertyFactory, nameof(propertyFactory));

            // The number wraps from 9999 back to 0, so Seq stays within four digits; after 10000
            // events numbers repeat, and they identify events only within that window.
            // Loggers are shared between threads: the check and the increment are taken together.
            uint sequenceNumber;
            lock (_sequenceLock)
            {
                if (_sequenceNumber >= 10000u)
                    _sequenceNumber = 0;
                sequenceNumber = _sequenceNumber++;
            }

            LogEventProperty property = propertyFactory.CreateProperty(_sequenceNumberPropertyName, sequenceNumber);
            logEvent.AddPropertyIfAbsent(property);
        }
    }
}
