/*
 * Gives process-wide access to a single PlatformSettings instance, loaded lazily on the first read
 * of Settings and kept in static fields. Loading resolves the root folder from the FPROOT
 * environment variable, then either reads settings.json from that folder or writes a fresh file
 * from built-in defaults. SaveSettings and ResetDefaultSettings write to the file name found by
 * the last load, so a load has to happen before either is called; DeleteSettingsFile triggers one
 * itself. Failures while saving or deleting are reported as false rather than thrown.
 */
using System.IO;
using System.Text.Json;
using System;
using DRAVEVIO.Robotics.Tpu.Common;

namespace DRAVEVIO.Robotics.Tpu.Shell
{
    public static class SettingsManager
    {
        /// <summary>
        /// Looked up at machine, user and process scope, in that order.
        /// </summary>
        private const string _rootEnvironmentVariableName = "FPROOT";
        private static string _rootFolder;
        private static string _settingsFileName;
        /// <summary>
        /// Null until the first load; Settings and DeleteSettingsFile test it to decide whether to
        /// load.
        /// </summary>
        private static PlatformSettings _settings { get; set; }
        public static PlatformSettings Settings 
        {
            get
            {
                if (_settings == null)
                {
                    LoadSettings();
                }
                return _settings;
            }
        }
        /// <summary>
        /// Sets _rootFolder, _settingsFileName and _settings as side effects; both callers ignore
        /// the returned value.
        /// </summary>
        private static PlatformSettings LoadSettings()
        {
            //Get root folder, set default if it doesn't exist
            _rootFolder = Environment.GetEnvironmentVariable(_rootEnvironmentVariableName, EnvironmentVariableTarget.Machine);
            if (string.IsNullOrEmpty(_rootFolder))
            {
                _rootFolder = Environment.GetEnvironmentVariable(_rootEnvironmentVariableName, EnvironmentVariableTarget.User);
                if (string.IsNullOrEmpty(_rootFolder)) _rootFolder = Environment.GetEnvironmentVariable(_rootEnvironmentVariableName);
                if (string.IsNullOrEmpty(_rootFolder))
                {
                    // When no scope defines the variable, a default is stored at user scope and
                    // read back from that scope, so later runs find it there.
                    Environment.SetEnvironmentVariable(_rootEnvironmentVariableName, "C:\\M10", EnvironmentVariableTarget.User);
                    _rootFolder = Environment.GetEnvironmentVariable(_rootEnvironmentVariableName, EnvironmentVariableTarget.User);
                }
            }

            // Set settingsJson path, load file or set settings with defaults and save them
            if (_rootFolder == null)
            {
                throw new ArgumentException("Failed to set root folder in SettingsManager");
            }
            // Kept for SaveSettings, which writes to exactly this name.
            _settingsFileName = _rootFolder + "\\" + "settings.json";
            if (File.Exists(_settingsFileName) == false)
            {
                if (Directory.Exists(_rootFolder) == false)
                {
                    Directory.CreateDirectory(_rootFolder);
                }
                _settings = GetDefaultSettings();
                // The save result is ignored; if writing fails, the defaults stay in memory and
                // the next process again finds no file and recreates them.
                SaveSettings();
            }
            else
            {
                var jsonString = File.ReadAllText(_settingsFileName);
                _settings = System.Text.Json.JsonSerializer.Deserialize<PlatformSettings>(jsonString);
                // RootFolder is JsonIgnore and so absent from the file, so it is restored here;
                // without it every *Full path property would throw.
                _settings.RootFolder = _rootFolder;
            }
            return _settings;
        }

        /// <summary>
        /// Takes RootFolder from _rootFolder, so it depends on a load having already resolved the
        /// root folder; otherwise RootFolder is null.
        /// </summary>
        private static PlatformSettings GetDefaultSettings()
        {
            PlatformSettings settings = new PlatformSettings
            {
                RwsUser = "Default User",
                RootFolder = _rootFolder,
                RwsPassword = "<RWS_PASSWORD>",
                FpProcotolLaunchStr = "flexpendant:",
                FpProcessName = "DRAVEVIO.Robotics.Apps.Shell.exe",
                RwsAddress = "https://192.168.125.1",
                LocalUpdateFolder = "Inbox",
                UpdateShellFolder = @"Apps\Tpu.UpdateShell",
                InstallerFolder = @"Apps\Tpu.Installer",
                InstallerFileName = "DRAVEVIO.Robotics.Tpu.Shell.Installer.exe",
                WinShellPath = @"Apps\Tpu.WinShell\DRAVEVIO.Robotics.Tpu.Shell.WinShell.exe",
                HistoryFolder = "History",
                UpdateShellFileName = "DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.exe",
                RemotePaths = new[] { @"products/FlexPendant" },
                PipeName = "UpdateShellInstallerPipe",
                InstallerUserAccountName = "FpInstaller",
                ControllerUpdates = true,
                UsbUpdates = true,
                UsbRootFolder = "M10",
                Language = "en-US",
                EnableBrowser = false,
            };

            return settings;
        }

        /// <summary>
        /// Replaces the in-memory settings and overwrites the file; it needs a prior load, since
        /// _settingsFileName is only set there.
        /// </summary>
        public static bool ResetDefaultSettings()
        {
            _settings = GetDefaultSettings();
            return SaveSettings();
        }

        public static bool SaveSettings()
        {
            bool succeeded = true;
            try
            {
                // Only properties without JsonIgnore are written, so RootFolder, the *Full paths
                // and the registry-backed FallbackBaselineState never reach the file.
                var newJsonString = System.Text.Json.JsonSerializer.Serialize(_settings,
                    new JsonSerializerOptions { WriteIndented = true });
                FileHelper.CreateFileNoBuffering(newJsonString, _settingsFileName);
            }
            catch
            {
                // Any exception, including one caused by a file name not yet set by a load,
                // becomes a false return.
                succeeded = false;
            }
            return succeeded;
        }

        /// <summary>
        /// A missing file counts as deleted. _rootFolder is only set by a load, so one runs first
        /// when Settings has not been read yet.
        /// </summary>
        public static bool DeleteSettingsFile()
        {
            var deleted = false;
            if (_settings == null) LoadSettings();
            // Same path that LoadSettings stores in _settingsFileName, built here with
            // Path.Combine.
            var settingsFileName = Path.Combine(_rootFolder, "settings.json");
            if (File.Exists(settingsFileName))
            {
                try
                {
                    File.Delete(settingsFileName);
                    deleted = true;
                }
                catch
                {
                    deleted = false;
                }
            }
            else
            {
                deleted = true;
            }
            // _settings is left in place, so a later SaveSettings writes the file again from
            // memory.
            return deleted;
        }
    }
}
