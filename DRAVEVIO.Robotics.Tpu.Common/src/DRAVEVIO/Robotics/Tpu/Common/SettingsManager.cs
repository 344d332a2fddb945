/*
 * Keeps one process-wide PlatformSettings instance, loaded lazily on the first read of Settings
 * and cached in a static field afterward. Loading resolves a root folder from the FPROOT
 * environment variable and creates a user-level value when none exists. It then either reads
 * settings.json from that folder or writes a default file there. LoadSettings sets the root and
 * file name that SaveSettings and ResetDefaultSettings use, so it must run before either.
 * DeleteSettingsFile removes the file but leaves the cached instance in place.
 */
using System;
using System.IO;
using System.Text.Json;
using DRAVEVIO.Robotics.Tpu.Logging;
using Microsoft.Win32;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    public static class SettingsManager
    {
        private const string _rootEnvironmentVariableName = "FPROOT";
        
        private static string _settingsFileName;
        private static string _rootFolder;

        private static PlatformSettings _settings { get; set; }

        public static PlatformSettings Settings
        {
            get
            {
                // Nothing clears _settings, so edits made to settings.json after the first read
                // are never picked up in this process.
                if (_settings == null)
                {
                    LoadSettings();
                }
                return _settings;
            }
        }
        /// <summary>
        /// Resolves the root folder in order machine variable, user variable, process variable, then a per-user
        /// fallback. Runs on every first read of Settings, so the root is fixed for the process
        /// lifetime.
        /// </summary>
        private static PlatformSettings LoadSettings()
        {
            _rootFolder = Environment.GetEnvironmentVariable(_rootEnvironmentVariableName, EnvironmentVariableTarget.Machine);
            if (string.IsNullOrEmpty(_rootFolder))
            {
                _rootFolder = Environment.GetEnvironmentVariable(_rootEnvironmentVariableName, EnvironmentVariableTarget.User);
                if (string.IsNullOrEmpty(_rootFolder)) _rootFolder = Environment.GetEnvironmentVariable(_rootEnvironmentVariableName);
                if (string.IsNullOrEmpty(_rootFolder))
                {
                    // Written at user scope so that processes started later by the same user
                    // resolve the same root instead of falling back again.
                    Environment.SetEnvironmentVariable(_rootEnvironmentVariableName, @"C:\M10",
                        EnvironmentVariableTarget.User);
                    _rootFolder = Environment.GetEnvironmentVariable(_rootEnvironmentVariableName, EnvironmentVariableTarget.User);
                }
            }

            // Reached only when the user-level value still reads back as null after being written.
            if (_rootFolder == null)
            {
                throw new ArgumentException("Failed to set root folder in SettingsManager");
            }

            // Built by string interpolation, while DeleteSettingsFile builds the same path with
            // Path.Combine.
            _settingsFileName = $@"{_rootFolder}\settings.json";
            if (!File.Exists(_settingsFileName))
            {
                // On a first run the folder may not exist yet, and the save needs it.
                if (!Directory.Exists(_rootFolder))
                {
                    Directory.CreateDirectory(_rootFolder);
                }
                _settings = GetDefaultSettings();
                SaveSettings();
            }
            else
            {
                string settingsData = File.ReadAllText(_settingsFileName);
                // Properties missing from the JSON stay at their C# defaults (null or false), not
                // at the GetDefaultSettings values.
                _settings = JsonSerializer.Deserialize<PlatformSettings>(settingsData);
                // RootFolder is JsonIgnore, so it has to be assigned here or every *Full property
                // throws.
                _settings.RootFolder = _rootFolder;
            }

            return _settings;
        }

        private static PlatformSettings GetDefaultSettings()
        {
            PlatformSettings settings = new PlatformSettings();
            settings.RwsUser = "Default User";
            // Relies on _rootFolder having been resolved by LoadSettings; before that it is null.
            settings.RootFolder = _rootFolder;
            settings.RwsPassword = "<RWS_PASSWORD>";
            // Ends in a colon, so FpProcotolLaunchStrIsCustom reports false for the default.
            settings.FpProcotolLaunchStr = "flexpendant:";
            settings.FpProcessName = "DRAVEVIO.Robotics.Apps.Shell.exe";
            settings.RwsAddress = "https://192.168.125.1";
            settings.LocalUpdateFolder = @"Inbox";
            settings.UpdateShellFolder = @"Apps\Tpu.UpdateShell";
            settings.InstallerFolder = @"Apps\Tpu.Installer";
            settings.InstallerFileName = @"DRAVEVIO.Robotics.Tpu.Shell.Installer.exe";
            settings.WinShellPath = @"Apps\Tpu.WinShell\DRAVEVIO.Robotics.Tpu.Shell.WinShell.exe";
            settings.HistoryFolder = @"History";
            settings.UpdateShellFileName = @"DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.exe";
            // A fixed-size array behind IList, so Add or Remove on the default list throws
            // NotSupportedException.
            settings.RemotePaths = new[] { "products/FlexPendant" };
            settings.PipeName = "UpdateShellInstallerPipe";
            settings.InstallerUserAccountName = "FpInstaller";
            settings.ControllerUpdates = true;
            settings.UsbUpdates = true;
            settings.UsbRootFolder = "M10";
            settings.Language = "en-US";

            return settings;
        }

        public static bool ResetDefaultSettings()
        {
            // Replaces the cached instance outright, so references taken earlier from Settings
            // keep the old values.
            _settings = GetDefaultSettings();

            return SaveSettings();
        }


        /// <summary>
        ///
        /// Name:           SaveSettings
        ///
        /// Description:    Updates the settings file with the current settings.   This has been
        ///                 refactored to use the file helper call which guarentees the data is written
        ///                 to the file.   
        ///
        /// </summary>
        public static bool SaveSettings()
        {
            bool result = true;
            try
            {
                // Only properties without JsonIgnore are written, so RootFolder, the *Full paths
                // and the registry-backed fallback values never reach the file.
                string settingsData = JsonSerializer.Serialize(_settings, new JsonSerializerOptions {WriteIndented = true});
                FileHelper.CreateFileNoBuffering( settingsData, _settingsFileName );
            }
            catch
            {
                // Any serialization or write exception is swallowed and reported only as false.
                result = false;
            }

            return result;
        }

        public static bool DeleteSettingsFile()
        {
            // Deleting a file that is absent counts as success; only a failed delete returns
            // false. The root folder is known once the settings are read.
            if (_settings == null) LoadSettings();
            // The cached _settings stays as it is, so Settings keeps returning the old values and
            // a later SaveSettings recreates the file.
            string fileName = Path.Combine(_rootFolder, "settings.json");
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }
    }
}
