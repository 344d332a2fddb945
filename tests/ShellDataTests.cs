/*
 * Checks that ApplicationDataStore saves its data to a JSON file and loads it back, starting with
 * default data when the file does not exist, and that CultureHelper maps two-letter controller
 * languages to full culture names.
 */
using System.IO;
using DRAVEVIO.Robotics.Tpu.Common;
using DRAVEVIO.Robotics.Tpu.Shell.UpdateShell;
using Xunit;

namespace DRAVEVIO.Robotics.Tpu.Tests
{
    public class ShellDataTests
    {
        [Fact]
        public void TheShellsDataIsSavedAndLoadedBackAndStartsFreshWithoutAFile()
        {
            // Neither the file nor its StoredData folder exists yet, so Load must start with fresh
            // data and Save must create the folder.
            string file = Path.Combine(TestEnvironment.NewFolder(), "StoredData", "UpdateShell.Data.json");
            var store = new ApplicationDataStore<UpdateShellData>(file);
            store.Load();
            Assert.Equal(0, store.Data.UnhandledExceptionCounter);

            store.Data.UnhandledExceptionCounter = 2;
            store.Data.FpAppRecoveryCounter = 1;
            store.Save();

            // A second store on the same path shows that the values came from the file, not from
            // memory.
            var reloaded = new ApplicationDataStore<UpdateShellData>(file);
            reloaded.Load();
            Assert.Equal((2, 1), (reloaded.Data.UnhandledExceptionCounter, reloaded.Data.FpAppRecoveryCounter));
        }

        [Fact]
        public void ControllerLanguagesMapToTheCulturesTheSettingsKeep()
        {
            // A bare language code becomes a specific culture, for example en to en-US and zh to
            // zh-CN.
            Assert.Equal("en-US", CultureHelper.GetCulture("en").Name);
            Assert.Equal("zh-CN", CultureHelper.GetCulture("zh").Name);
        }
    }
}
