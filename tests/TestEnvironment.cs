using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The settings managers and the static logger are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Tpu.Tests
{
    /// <summary>
    /// Gives the test process its own FPROOT before any settings are read: a fresh folder holding
    /// TestData/settings.json, under the file name the settings managers build.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Root { get; private set; }

        public static string SettingsFile => Root + "\\settings.json";

        [ModuleInitializer]
        internal static void Initialize()
        {
            Root = Path.Combine(Path.GetTempPath(), "tpu-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "TestData", "settings.json"), SettingsFile);
            Environment.SetEnvironmentVariable("FPROOT", Root);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
