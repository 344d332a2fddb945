/*
 * Throws away every Serilog log event; used as the fallback when the UDP sink can't be created.
 */
namespace DRAVEVIO.Robotics.Tpu.Logging.Core
{
    using Serilog.Core;
    using Serilog.Events;

    internal class NullSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
        }
    }
}
