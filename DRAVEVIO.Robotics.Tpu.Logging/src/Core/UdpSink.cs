/*
 * Sends each Serilog event over UDP: the formatter renders the event to text, which is encoded as
 * UTF-8 and sent as one datagram to the address and port fixed at construction.
 */
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace DRAVEVIO.Robotics.Tpu.Logging.Core
{
    public class UdpSink : ILogEventSink, IDisposable
    {
        private UdpClient _udpClient;
        private readonly ITextFormatter _formatter;

        private bool _disposedValue;

        public UdpSink(string address, int port, ITextFormatter formatter)
        {
            _formatter = formatter;
            // The client is tied to one remote endpoint here, so Send needs no address on each
            // call.
            _udpClient = new UdpClient(address, port);
        }

        public void Emit(LogEvent logEvent)
        {
            using (var writer = new StringWriter())
            {
                _formatter.Format(logEvent, writer);
                // One event becomes exactly one datagram, and nothing splits or batches the bytes.
                var bytes = Encoding.UTF8.GetBytes(writer.ToString().ToCharArray());
                _udpClient.Send(bytes, bytes.Length);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _udpClient?.Dispose();
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
