using System;
using System.Globalization;
using Microsoft.Win32;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    /// <summary>
    /// Values kept in the registry under the product's key, one subkey per section, so that they
    /// outlive a reset of settings.json. Windows only.
    /// </summary>
    public static class SettingsRegistryHelper
    {
        private const string _productKey = @"SOFTWARE\DRAVEVIO\Robotics\Tpu";

        public enum StorageSection
        {
            Common
        }

        /// <summary>
        /// Gives defaultValue when the section or the value does not exist.
        /// </summary>
        public static T GetRegistryValue<T>(StorageSection section, string name, T defaultValue)
        {
            using RegistryKey key = Registry.LocalMachine.OpenSubKey($@"{_productKey}\{section}");
            object value = key?.GetValue(name);
            return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static void SetRegistryValue<T>(StorageSection section, string name, T value)
        {
            using RegistryKey key = Registry.LocalMachine.CreateSubKey($@"{_productKey}\{section}");
            key.SetValue(name, value);
        }

        /// <summary>
        /// Commits the product's values to disk at once instead of at the system's lazy flush.
        /// </summary>
        public static void FlushRegistry()
        {
            using RegistryKey key = Registry.LocalMachine.OpenSubKey(_productKey);
            key?.Flush();
        }
    }
}
