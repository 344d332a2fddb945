/*
 * Checks the logging layer: the static Log forwarding to a Serilog-backed logger that writes a
 * per-application Dev log file, the sequence numbers it stamps on lines, the level filter of
 * TraceLogger, and the mapping of LogLevel to Serilog levels. LogIntoNewDevLogFile sets Log.Logger
 * for the length of one action, restores a silent logger afterwards, and returns the lines of the
 * file that was written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.Tpu.Logging.Abstractions;
using DRAVEVIO.Robotics.Tpu.Logging.Core;
using DRAVEVIO.Robotics.Tpu.Logging.SerilogSupport;
using Serilog.Events;
using Xunit;

namespace DRAVEVIO.Robotics.Tpu.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Logs what write logs through the static Log into a new application's Dev log file, and
        /// gives the file's lines.
        /// </summary>
        private static string[] LogIntoNewDevLogFile(Action write)
        {
            // A random application name gives each call its own log file, which lets Single below
            // find exactly one match.
            string app = "LogTest" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var logger = new SerilogLogger(SerilogUtil.CreateLogConfiguration(app, AppContext.BaseDirectory, false));
            try
            {
                Log.Logger = logger;
                write();
            }
            finally
            {
                // Restoring a silent TraceLogger before disposing keeps later tests from writing
                // through a disposed logger.
                Log.Logger = new TraceLogger(LogLevel.None);
                logger.Dispose();
            }

            // The file is looked up under the test FPROOT, not the base directory passed above;
            // Single throws if there is no match or more than one.
            string file = Directory.GetFiles(Path.Combine(TestEnvironment.Root, "Logs"), app + ".Dev_*.log").Single();
            return File.ReadAllLines(file);
        }

        [Fact]
        public void StaticLogWritesThroughSerilogLoggerIntoTheDevLogFile()
        {
            string[] lines = LogIntoNewDevLogFile(() =>
            {
                Log.ForContext<LoggingTests>().Information("first line");
                Log.Warning("second line");
                // Null is refused while the Serilog logger is in place, so the following Warning
                // still reaches the file.
                Assert.Throws<ArgumentNullException>(() => Log.Logger = null);
            });
            // Each line starts with its sequence number and a bar; the first event is numbered 0.
            Assert.StartsWith("0|", lines[0]);
            // The source context appears as the class's full name after the level, and the line
            // ends with a space after the message.
            Assert.EndsWith($"INF {typeof(LoggingTests).FullName}|first line ", lines[0]);
            Assert.StartsWith("1|", lines[1]);
            // Without a context, the level is followed by a space and then the bar directly.
            Assert.Contains("WRN |second line", lines[1]);
        }

        [Fact]
        public void EventsLoggedFromSeveralThreadsAtOnceGetDistinctSequenceNumbers()
        {
            // 8000 events from up to four threads at once.
            string[] lines = LogIntoNewDevLogFile(() => Parallel.For(0, 8000, new ParallelOptions { MaxDegreeOfParallelism = 4 }, i => Log.Information("line")));
            var numbers = lines.Select(line => int.Parse(line.Split('|')[0])).OrderBy(n => n);
            // After sorting, the numbers must equal 0 to 7999 exactly, so any duplicate or gap
            // fails the test.
            Assert.Equal(Enumerable.Range(0, 8000), numbers);
        }

        [Fact]
        public void TraceLoggerWritesOnlyFromItsLevelUp()
        {
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                var logger = new TraceLogger(LogLevel.Warning);
                logger.Write(LogLevel.Information, "too low");
                logger.Write(LogLevel.Error, new InvalidOperationException("broken"), "high enough");
                // Flushed before the listener is removed, so the StringWriter holds everything
                // that was written.
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // Information is below the Warning level the logger was created with, so it is
            // dropped.
            Assert.DoesNotContain("too low", output.ToString());
            Assert.Contains("Exception: broken", output.ToString());
            Assert.Contains("Message: high enough", output.ToString());
        }

        [Fact]
        public void LogLevelsConvertToSerilogLevels()
        {
            // Critical maps to Fatal and None to Verbose, the two levels whose names differ in
            // Serilog.
            Assert.Equal(LogEventLevel.Fatal, LogLevel.Critical.Convert());
            Assert.Equal(LogEventLevel.Verbose, LogLevel.None.Convert());
            Assert.Equal(LogEventLevel.Warning, LogLevel.Warning.Convert());
        }
    }
}
