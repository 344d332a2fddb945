using System;
using System.Globalization;
using System.Linq;
using System.Net;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    /// <summary>
    /// Holder for robot credentials.
    /// </summary>
    public class RobotCredentials
    {
        /// <summary>
        /// Base constructor for Robot credentials
        /// </summary>
        /// <param name="userName"> User name</param>
        /// <param name="password"> Password</param>
        public RobotCredentials(string userName, string password) : this(userName, password, false) { }


        /// <summary>
        /// Constructor with Local flag
        /// </summary>
        /// <param name="userName">User name</param>
        /// <param name="password">Password</param>
        /// <param name="local">Local flag. True to create point location based on local upper left corner. Otherwise use world coordinate system.</param>
        public RobotCredentials(string userName, string password, bool local)
            : this(userName, password, local, "TPU")
        {
        }

        /// <summary>
        /// Constructor with local flag and application
        /// </summary>
        /// <param name="userName">User name</param>
        /// <param name="password">Password</param>
        /// <param name="local">Local flag. True to create point location based on local upper left corner. Otherwise use world coordinate system.</param>
        /// <param name="application">Application that the connection will be initiated from. The application string must not contain any '.' - characters. Otherwise it causes a problem with logging in to RW6</param>
        public RobotCredentials(string userName, string password, bool local, string application)
        {
            this._userName = userName;
            this._application = application;
            this._encryptedPassword = RobotCredentials.EncryptPassword(password);
            this._local = local;
            this._netCreds = new NetworkCredential(userName, password);
        }

        /// <summary>
        /// Default credentials.
        /// </summary>
        public static RobotCredentials Default { get { return _defaultCreds; } }

        /// <summary>
        /// Default Local credentials.
        /// </summary>
        public static RobotCredentials DefaultLocal { get { return _localCreds; } }

        /// <summary>
        /// Gets the User name
        /// </summary>
        public string UserName { get { return this._userName; } }

        /// <summary>
        /// Gets the application that the credentials are for.
        /// </summary>
        public string Application { get { return this._application; } }


        /// <summary>
        /// Gets true if this credentials are used to create local reference.
        /// Use isLocal with false to createreference based on World.
        /// </summary>
        public bool Local { get { return this._local; } }

        internal string EncryptedPassword { get { return this._encryptedPassword; } }

        /// <summary>
        /// Gets the Network credentials 
        /// </summary>
        public NetworkCredential NetworkCredentials { get { return this._netCreds; } }

        private static string EncryptPassword(string password)
        {
            if (password == null)
                password = string.Empty;

            if (password.Length > 99)
                throw new ArgumentException("Password length exceeded");

            int encodedTo = password.Length;
            int[] AddMod3 = new int[] { 1, 2, 3, 0 };
            char[] CA = new char[password.Length];
            for (int i = 0; i < password.Length; i++)
            {
                int v = (UInt16)(password[i] + AddMod3[i % 3]);
                CA[i] = (char)v;
                /* this version wont encrypt national chars */
                if ((v < 32 || v > 126) && (v < 160 || v > 255))
                {
                    encodedTo = i;
                    break;
                }
            }
            string enc = new string(CA);

            var encryptedpassword = encodedTo.ToString("00", CultureInfo.InvariantCulture) + ";" + enc.Substring(0, encodedTo);
            if (encodedTo < password.Length)
            {
                // append rest of password as is
                encryptedpassword += password.Substring(encodedTo, password.Length - encodedTo);
            }
            return encryptedpassword;
        }

        private static string DecryptPassword(string encryptedpassword)
        {
            if (encryptedpassword.Length < 3 || encryptedpassword[2] != ';')
            {
                throw new ArgumentException("Unexpected format");
            }

            if (!Int32.TryParse(encryptedpassword.AsSpan(0, 2), out int encodedTo))
            {
                throw new ArgumentException("Unexpected format");
            }

            encryptedpassword = encryptedpassword.Substring(3);
            int[] AddMod3 = new int[] { 1, 2, 3, 0 };
            char[] CA = new char[encodedTo];
            for (int i = 0; i < encodedTo; i++)
            {
                var v = (UInt16)(encryptedpassword[i] - AddMod3[i % 3]);
                CA[i] = (char)v;
            }
            string password = new string(CA);
            if (encodedTo < encryptedpassword.Length)
            {
                // append rest of password as is
                password += encryptedpassword.Substring(encodedTo);
            }
            return password;
        }

        /// <summary>
        /// Get encrypted credentials to be used when launching a session.
        /// </summary>
        /// <returns>Encrypted credentials.</returns>
        public string GetEncryptedCredentials()
        {
            var creds = "/user:" + RobotCredentials.EncryptPassword(UserName) +
                        "/pwd:" + this.EncryptedPassword;
            return creds;
        }


        /// <summary>
        /// Creates a robot credentials from a formatted encrypted value, suitable for passing to robot studio service plugins.  
        /// </summary>
        /// <param name="value">Command line encoded credentials.</param>
        /// <returns>A new robot credentials.</returns>

        public static RobotCredentials CreateFromEncryptedCredentials(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("Invalid value", nameof(value));

            if (!value.StartsWith("/user:", StringComparison.Ordinal))
            {
                throw new ArgumentException("Unexpected format");
            }

            value = value.Substring(6);
            var idx = value.IndexOf("/pwd:", StringComparison.Ordinal);
            if (idx == -1)
            {
                throw new ArgumentException("Unexpected format");
            }

            var user = value.Substring(0, idx);
            var password = value.Substring(idx + 5);
            user = RobotCredentials.DecryptPassword(user);
            password = RobotCredentials.DecryptPassword(password);
            return new RobotCredentials(user, password);
        }

        /// <summary>
        /// Clone RobotCredentials 
        /// </summary>
        /// <param name="asLocal">True if the clone should be as local.</param>
        /// <returns>New credentials as a local.</returns>
        public RobotCredentials Clone(bool asLocal)
        {
            return new RobotCredentials(UserName, this._netCreds.Password, asLocal, this._application);
        }

        private static RobotCredentials _localCreds = new RobotCredentials("Default User", "robotics", true);
        private static RobotCredentials _defaultCreds = new RobotCredentials("Default User", "robotics", false);

        private string _application;
        private string _userName;
        private string _encryptedPassword;
        private bool _local;
        private NetworkCredential _netCreds;
    }
}
