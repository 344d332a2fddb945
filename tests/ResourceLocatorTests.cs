/*
 * Checks that resource lookups give English text for known keys and fall back to the key itself.
 */
using DRAVEVIO.Robotics.Tpu.Resources;
using Xunit;

namespace DRAVEVIO.Robotics.Tpu.Tests
{
    public class ResourceLocatorTests
    {
        [Fact]
        public void KnownKeysGiveEnglishTextAndUnknownKeysThemselves()
        {
            Assert.Equal("Uninstall", ResourceLocator.GetString("MainWindow_Uninstall"));
            Assert.Equal("The controller is starting...", ResourceLocator.GetString("RobStartupState_Starting"));
            // An unknown key comes back unchanged, not as null or an empty string.
            Assert.Equal("No_Such_Key", ResourceLocator.GetString("No_Such_Key"));
        }
    }
}
