/*
 * Gives the pendant's hardware generation from the registry and acts on the device through
 * Windows: it starts shutdown.exe, sets named events that the WinShell created, and calls
 * kernel32, user32 and mscms through P/Invoke. No state is held, so each call reads or acts
 * afresh. When not on Windows, the event and colour profile calls answer false instead of acting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    /// <summary>
    /// The pendant device: its hardware, restart, the WinShell's restart events, clock and screen
    /// colour profile. Off the pendant IsRunOnTpu is false and the events are not set.
    /// </summary>
    public static class DeviceHelper
    {
        /// <summary>
        /// The Global\ prefix names the events in the machine-wide namespace, so a WinShell in
        /// another session opens the same ones.
        /// </summary>
        private const string _restartDeviceEventName = @"Global\DRAVEVIO.Robotics.Tpu.RestartDevice";
        private const string _restartWinShellEventName = @"Global\DRAVEVIO.Robotics.Tpu.RestartWinShell";

        public static FlexPendantHardware HardwareVersion => RegistryHelper.HardwareVersion;

        /// <summary>
        /// A missing registry value reads as 0, which is Unknown. Any other number counts as the
        /// pendant, even one outside the enum.
        /// </summary>
        public static bool IsRunOnTpu => HardwareVersion != FlexPendantHardware.Unknown;

        public static void Restart()
        {
            // /t 0 restarts without delay. The call returns once shutdown.exe has started and does
            // not wait for it.
            Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
        }

        /// <summary>
        /// Asks the WinShell to restart the device; false when no WinShell listens.
        /// </summary>
        public static bool SetRestartDeviceEvent() => SetEvent(_restartDeviceEventName);

        /// <summary>
        /// Asks the WinShell to restart itself; false when no WinShell listens.
        /// </summary>
        public static bool SetRestartWinShellEvent() => SetEvent(_restartWinShellEventName);

        private static bool SetEvent(string name)
        {
            // TryOpenExisting never creates the event, so the answer is false when no WinShell has
            // made it.
            if (!OperatingSystem.IsWindows() || !EventWaitHandle.TryOpenExisting(name, out EventWaitHandle restartEvent))
                return false;

            using (restartEvent)
            {
                return restartEvent.Set();
            }
        }

        /// <summary>
        /// Sets the system clock; the controller's time is UTC.
        /// </summary>
        public static void SynchronizeTimeWithController(DateTime utcTime)
        {
            // DayOfWeek and Milliseconds stay 0, so 12:30:45.900 UTC sets the clock to
            // 12:30:45.000.
            var time = new SystemTime
            {
                Year = (ushort)utcTime.Year, Month = (ushort)utcTime.Month, Day = (ushort)utcTime.Day,
                Hour = (ushort)utcTime.Hour, Minute = (ushort)utcTime.Minute, Second = (ushort)utcTime.Second,
            };
            // SetLastError on the import keeps the Win32 code for GetLastWin32Error, so the
            // exception carries the reason for the failure.
            if (!SetSystemTime(ref time))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Installs the ICC profile and makes it the primary display's profile for all users.
        /// </summary>
        public static bool SetColorProfile(string iccFilePath)
        {
            // The checks short-circuit, so a missing file is never installed and the displays are
            // not queried after a failed install.
            if (!OperatingSystem.IsWindows() || !File.Exists(iccFilePath) || !InstallColorProfile(null, iccFilePath))
                return false;

            var adapter = new DisplayDevice { Size = Marshal.SizeOf<DisplayDevice>() };
            var monitor = new DisplayDevice { Size = Marshal.SizeOf<DisplayDevice>() };
            // Index 0 with no device name gives the first adapter, and index 0 under that
            // adapter's name gives its first monitor. The interface-name flag fills DeviceKey with
            // the path that the association takes as the device. The profile is then named by its
            // file name alone.
            return EnumDisplayDevices(null, 0, ref adapter, 0)
                && EnumDisplayDevices(adapter.DeviceName, 0, ref monitor, 1 /* EDD_GET_DEVICE_INTERFACE_NAME */)
                && WcsAssociateColorProfileWithDevice(0 /* system wide */, Path.GetFileName(iccFilePath), monitor.DeviceKey);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SystemTime
        {
            public ushort Year, Month, DayOfWeek, Day, Hour, Minute, Second, Milliseconds;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DisplayDevice
        {
            public int Size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetSystemTime(ref SystemTime time);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplayDevicesW")]
        private static extern bool EnumDisplayDevices(string device, uint deviceIndex, ref DisplayDevice displayDevice, uint flags);

        [DllImport("mscms.dll", CharSet = CharSet.Unicode, EntryPoint = "InstallColorProfileW", SetLastError = true)]
        private static extern bool InstallColorProfile(string machineName, string profileName);

        [DllImport("mscms.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WcsAssociateColorProfileWithDevice(int scope, string profileName, string deviceName);
    }
}
