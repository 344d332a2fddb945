/*
 * Checks that RobUpdateParser reads Update entries from an updates XML document, including their
 * type, version, path and flag attributes, and leaves out incomplete or unknown ones. It also
 * checks how UpdateInfo splits its Parameters string into named values.
 */
using System;
using System.IO;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Tpu.Shell.Update;
using Xunit;

namespace DRAVEVIO.Robotics.Tpu.Tests
{
    public class UpdateParserTests
    {
        [Fact]
        public void ValidEntriesAreReadWithTheirFlagsAndIncompleteOnesLeftOut()
        {
            // The type and flag values differ in case from the enum and boolean names, for example
            // "updateshell" and "True", so matching ignores case.
            var xml = XDocument.Parse(@"<Updates>
  <Update type=""updateshell"" RequiresRestart=""true"" Force=""True"" LongRunning=""false"">
    <Id>TPU.UpdateShell</Id><DisplayName>UpdateShell</DisplayName><Version>1.2.3.4</Version>
    <Path>Apps/UpdateShell</Path><Parameters>-a 1</Parameters><Checksum>ab12</Checksum>
    <IgnoreChecksumVerification>true</IgnoreChecksumVerification>
  </Update>
  <Update type=""OSImage""><Id>OS</Id><DisplayName>OS image</DisplayName><Path>os</Path></Update>
  <Update type=""NoSuchType""><Id>X</Id><DisplayName>X</DisplayName><Version>1.0</Version><Path>x</Path></Update>
</Updates>");

            // The OSImage entry has no Version and the third has an unknown type, so only the
            // first one survives.
            UpdateInfo update = Assert.Single(RobUpdateParser.GetUpdateInfoFromXml(xml));
            Assert.Equal(UpdateType.UpdateShell, update.UpdateType);
            Assert.Equal(new Version(1, 2, 3, 4), update.Version);
            // The forward-slash path comes back in the platform's Path.Combine form.
            Assert.Equal(Path.Combine("Apps", "UpdateShell"), update.Path);
            Assert.True(update.RequiresRestart);
            Assert.True(update.Force);
            Assert.False(update.LongRunning);
            Assert.True(update.IgnoreChecksumVerification);
            // There is no InstallationFilePath element, so the property stays null.
            Assert.Null(update.InstallationFilePath);
        }

        [Fact]
        public void NamedParametersTakeQuotedValuesAndNeedADash()
        {
            var update = new UpdateInfo { Parameters = "-folder \"C:/Program Files/App\" -quiet" };
            var values = update.GetParametersAsNamedValues();
            // Names lose their dash, and a quoted value keeps its spaces without the quotes.
            Assert.Equal("C:/Program Files/App", values["folder"]);
            // A name with no value maps to an empty string.
            Assert.Equal(string.Empty, values["quiet"]);

            update.Parameters = "-a 1 b 2";
            // "b" has no leading dash, so the whole string is rejected.
            Assert.Throws<ArgumentException>(() => update.GetParametersAsNamedValues());
        }
    }
}
