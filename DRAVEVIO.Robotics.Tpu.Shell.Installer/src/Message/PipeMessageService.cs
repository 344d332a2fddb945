using System;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.Tpu.Logging.Core;

namespace DRAVEVIO.Robotics.Tpu.Shell.Installer.Message
{
    /// <summary>
    /// Sends message to the UCN shell.
    /// </summary>    
    public class PipeMessageService : IDisposable
    {
        #region Member variables

        // Name of the pipe in Windows.
        private string _pipeName;
        // Pipe used to send message to the shell.
        private NamedPipeClientStream _pipeClient;
        // StreamWriter used to send message to the pipe.
        private StreamWriter _streamWriter;
        // Used for checking object is not disposed twice.
        private bool _disposedValue = false;
        // The task handle of the reader stream.
        private Task? _dequeueMessagesTask;
        // Timeout to connect to event pipe. (= 1 second)
        private const int _connectTimeout = 1000;
        // Queue of messages that get dequeued in a new thread one by one and are send to the pipe.
        private BlockingCollection<InstallerMessage>? _messageQueue;
        #endregion

        /// <summary>
        /// Creates an instance of the PipeMessageService.
        /// </summary>
        /// <param name="pipeName">The name of the pipe.</param>
        public PipeMessageService(string pipeName)
        {
            // Empty and whitespace-only names are rejected as well as null, all with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(pipeName))
                throw new ArgumentNullException(nameof(pipeName));

            _pipeName = pipeName;
        }

        /// <summary>
        /// Starts the message sending via pipe. Always call this before calling enqueue.
        /// </summary>
        /// <returns>Task status</returns>
        public async Task Start()
        {
            // Only a consumer that is still running blocks a restart. Once it has finished, a new
            // pipe, writer and queue are created, and those of a start that failed to connect are
            // released first.
            if (_dequeueMessagesTask?.IsCompleted == false)
            {
                // Task already started, no need to restart;
                return;
            }

            Cleanup();

            // "." is the local machine. The client is write-only.
            _pipeClient = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out);
            _streamWriter = new StreamWriter(_pipeClient);

            _messageQueue = new BlockingCollection<InstallerMessage>();

            Log.Debug($"Connecting to pipe {_pipeName}");
            // Throws if the shell's pipe server does not accept within 1000 ms. In that case no
            // consumer task is started.
            await _pipeClient.ConnectAsync(_connectTimeout).ConfigureAwait(false);
            // Each line is flushed to the pipe as soon as it is written, so the shell receives
            // messages one at a time.
            _streamWriter.AutoFlush = true;
            _dequeueMessagesTask = Task.Run(async () =>
            {
                // Blocks until a message arrives. After CompleteAdding, the loop still drains the
                // remaining messages in order, then ends.
                foreach (var message in _messageQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        // One JSON object per line, so the newline is what separates messages for
                        // the reader.
                        var serializedData = JsonSerializer.Serialize(message);

                        await _streamWriter.WriteLineAsync(serializedData).ConfigureAwait(false);
                        Log.Debug($"Sending message {message}");
                    }
                    catch (InvalidOperationException)
                    {
                        Log.Debug("Adding was completed!");
                        break;
                    }
                    catch (IOException e)
                    {
                        // The shell has closed its end: the message is dropped, and so are the
                        // ones after it, until the queue is completed.
                        Log.Warning(e, $"Sending message {message} failed");
                    }
                }
                // Waits until the shell has read everything written before the pipe is disposed.
                // Elsewhere the pipe is a socket, which delivers what was written before it closes.
                if (OperatingSystem.IsWindows() && _pipeClient.IsConnected) _pipeClient.WaitForPipeDrain();
                Cleanup();
            });
        }

        /// <summary>
        /// Enqueues the message.
        /// </summary>
        /// <param name="type">Message type</param>
        /// <param name="message">The message to be send (Use {LogLocatin} meta string for showing the log location in the UCN Shell, if errors occured during backup and during restore.</param>
        public void Enqueue(MessageType type, string message)
        {
            // Requires Start to have created the queue. Adding after StopAsync throws
            // InvalidOperationException.
            _messageQueue.Add(new InstallerMessage(type, message));
        }

        /// <summary>
        /// Stops the message reading stream after all messages are sent.
        /// </summary>
        /// <returns>The task.</returns>   
        public Task StopAsync()
        {
            // Start was never run, so there is nothing to drain.
            if (_dequeueMessagesTask == null) return Task.CompletedTask;

            // The returned task completes only after the queued messages are sent, the pipe is
            // drained and the members are cleaned up.
            _messageQueue.CompleteAdding();
            return _dequeueMessagesTask;
        }

        /// <summary>
        /// Cleanup stream members.
        /// </summary>
        private void Cleanup()
        {
            _messageQueue?.Dispose();
            // On a pipe that never connected or that the shell has closed, the writer's last flush
            // throws; it closes the pipe all the same.
            try { _streamWriter?.Dispose(); } catch (Exception e) when (e is IOException || e is InvalidOperationException) { }
            _pipeClient?.Dispose();
        }

        #region IDisposable Support

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    Cleanup();
                }
                _disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
