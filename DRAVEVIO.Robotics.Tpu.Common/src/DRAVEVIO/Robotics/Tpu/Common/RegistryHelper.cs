using System;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    /// <summary>
    /// What the pendant's OS image records about the device under the product's registry key.
    /// Off Windows nothing is recorded.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// The OS image's version, 0.0 when none is recorded.
        /// </summary>
        public static Version GetOsImageVersion()
        {
            if (!OperatingSystem.IsWindows())
                return new Version();

            string value = SettingsRegistryHelper.GetRegistryValue(SettingsRegistryHelper.StorageSection.Common, "OsImageVersion", string.Empty);
            return Version.TryParse(value, out Version version) ? version : new Version();
        }

        public static bool JoystickCalibrationPerformed =>
            OperatingSystem.IsWindows() && SettingsRegistryHelper.GetRegistryValue(SettingsRegistryHelper.StorageSection.Common, nameof(JoystickCalibrationPerformed), 0) != 0;

        internal static FlexPendantHardware HardwareVersion =>
            OperatingSystem.IsWindows()
                ? (FlexPendantHardware)SettingsRegistryHelper.GetRegistryValue(SettingsRegistryHelper.StorageSection.Common, nameof(HardwareVersion), 0)
                : FlexPendantHardware.Unknown;
    }
}
