/*
 * Checks that RobotCredentials round-trips a user name and password through its encrypted string
 * form, and refuses over-long passwords and malformed encrypted values.
 */
using System;
using DRAVEVIO.Robotics.Tpu.Common;
using Xunit;

namespace DRAVEVIO.Robotics.Tpu.Tests
{
    public class RobotCredentialsTests
    {
        [Fact]
        public void EncryptedCredentialsComeBack()
        {
            // The password mixes a space with non-ASCII characters, so the round trip has to keep
            // them intact.
            string encrypted = new RobotCredentials("Operator", "s3cret pass\u00e9\u20ac!").GetEncryptedCredentials();
            // The encrypted form must not contain the plain password text.
            Assert.DoesNotContain("s3cret", encrypted);

            RobotCredentials back = RobotCredentials.CreateFromEncryptedCredentials(encrypted);
            Assert.Equal("Operator", back.UserName);
            Assert.Equal("s3cret pass\u00e9\u20ac!", back.NetworkCredentials.Password);
        }

        [Fact]
        public void OverlongPasswordsAndMalformedValuesAreRefused()
        {
            // A 100-character password is refused when it is constructed, before any encryption
            // happens.
            Assert.Throws<ArgumentException>(() => new RobotCredentials("user", new string('x', 100)));
            // An encrypted value holding only a user part, only a pwd part, or both parts with a
            // malformed user part is refused.
            Assert.Throws<ArgumentException>(() => RobotCredentials.CreateFromEncryptedCredentials("/user:04;vtfs"));
            Assert.Throws<ArgumentException>(() => RobotCredentials.CreateFromEncryptedCredentials("/pwd:04;vtfs"));
            Assert.Throws<ArgumentException>(() => RobotCredentials.CreateFromEncryptedCredentials("/user:xx;vtfs/pwd:04;vtfs"));
        }
    }
}
