/*
 * Checks that the shell settings come from the test FPROOT settings.json, that a change is saved
 * back to disk, and that resetting gives the defaults in memory and on disk. Because the settings
 * are process-wide, the test puts its original settings object back at the end.
 */
using System.IO;
using DRAVEVIO.Robotics.Tpu.Shell;
using Xunit;

namespace DRAVEVIO.Robotics.Tpu.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ShellSettingsAreReadFromFprootSavedAndResetToDefaults()
        {
            // These values come from the copied TestData settings.json, not from the defaults.
            PlatformSettings settings = SettingsManager.Settings;
            Assert.Equal(TestEnvironment.Root, settings.RootFolder);
            // The test pipe name differs from the default one, so the reset below can be told
            // apart from it.
            Assert.Equal("UpdateShellTestPipe", settings.PipeName);
            Assert.Equal(Path.Combine(TestEnvironment.Root, "Apps/Tpu.WinShell/DRAVEVIO.Robotics.Tpu.Shell.WinShell"), settings.WinShellPathFull);

            settings.Language = "de-DE";
            Assert.True(SettingsManager.SaveSettings());
            // The saved file is indented JSON, hence the space after the colon in the expected
            // text.
            Assert.Contains("\"Language\": \"de-DE\"", File.ReadAllText(TestEnvironment.SettingsFile));

            try
            {
                Assert.True(SettingsManager.ResetDefaultSettings());
                Assert.Equal("en-US", SettingsManager.Settings.Language);
                Assert.Equal("UpdateShellInstallerPipe", SettingsManager.Settings.PipeName);
                // Reset writes the defaults to the file as well as replacing the in-memory
                // settings.
                Assert.Contains("\"PipeName\": \"UpdateShellInstallerPipe\"", File.ReadAllText(TestEnvironment.SettingsFile));
            }
            finally
            {
                // The other tests read the test settings: put them back in memory and on disk.
                settings.Language = "en-US";
                // The private static _settings property is set back to the original object through
                // reflection, because the reset replaced it with a new one.
                typeof(SettingsManager).GetProperty("_settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, settings);
                SettingsManager.SaveSettings();
            }
        }
    }
}
