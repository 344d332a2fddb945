/*
 * Holds the platform's persisted settings: plain string and flag properties are serialized to
 * JSON, while properties marked JsonIgnore are either derived or stored elsewhere. Each *Full
 * property joins a relative setting onto RootFolder, which is not serialized and must be assigned
 * after deserialization before any of them is read. The fallback baseline state does not go
 * through JSON at all. It is read from and written to the Common section of the registry through
 * SettingsRegistryHelper on every access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;

using DRAVEVIO.Robotics.Tpu.Common;
using DRAVEVIO.Robotics.Tpu.Shell.Settings;

namespace DRAVEVIO.Robotics.Tpu.Shell.Settings
{
    /// <summary>
    /// Stored in the registry by name and parsed back from it; a name that fails to parse reads
    /// back as None, the zero value.
    /// </summary>
    public enum FallbackBaselineState
    {
        None,
        Init,
        TransferRequest,
        ReplaceRequest,
        CreateRequest,
        Prepared,
        ReconfigureRequired,
        CheckIfShouldBeRunAfterUpdateIfAvailable,
    }
}

namespace DRAVEVIO.Robotics.Tpu.Shell
{
    public class PlatformSettings
    {
        public string LocalUpdateFolder { get; set; }
        [JsonIgnore]
        public string LocalUpdateFolderFull { get => Path.Combine(RootFolder, LocalUpdateFolder); }
        public string UpdateShellFolder { get; set; }
        [JsonIgnore]
        public string UpdateShellFolderFull { get => Path.Combine(RootFolder, UpdateShellFolder); }
        public string InstallerFolder { get; set; }
        public string HistoryFolder { get; set; }
        [JsonIgnore]
        public string HistoryFolderFull { get => Path.Combine(RootFolder, HistoryFolder); }
        public string WinShellPath { get; set; }
        [JsonIgnore]
        public string WinShellPathFull { get => Path.Combine(RootFolder, WinShellPath); }
        public string UpdateShellFileName { get; set; }
        public string InstallerFileName { get; set; }
        [JsonIgnore]
        public string InstallerFolderFull { get => Path.Combine(RootFolder, InstallerFolder); }
        public bool UsbUpdates { get; set; }
        public string UsbRootFolder { get; set; }
        public string FpProcotolLaunchStr { get; set; }
        public string FpProcessName { get; set; }
        public bool ControllerUpdates { get; set; }
        public string RwsAddress { get; set; }
        public string RwsUser { get; set; }
        public string RwsPassword { get; set; }
        /// <summary>
        /// Excluded from JSON, so it is null after deserialization until SettingsManager assigns
        /// it.
        /// </summary>
        [JsonIgnore]
        public string RootFolder { get; set; }
        public IList<string> RemotePaths { get; set; }
        public string PipeName { get; set; }
        public string InstallerUserAccountName { get; set; }
        public string Language { get; set; }
        public bool EnableBrowser { get; set; }
        /// <summary>
        /// A fixed subfolder name rather than a setting, so this folder always lies under
        /// RootFolder.
        /// </summary>
        [JsonIgnore]
        public string ApplicationDataFolder { get => Path.Combine(RootFolder, "StoredData"); }

        /// <summary>
        /// True only for a non-blank launch string that does not end with a colon: the default
        /// "flexpendant:" gives false, while "flexpendant:open" gives true.
        /// </summary>
        [JsonIgnore]
        public bool FpProcotolLaunchStrIsCustom
        {
            get => !string.IsNullOrWhiteSpace(FpProcotolLaunchStr)
                && !FpProcotolLaunchStr.EndsWith(":", StringComparison.OrdinalIgnoreCase);
        }

        [JsonIgnore]
        public FallbackBaselineState FallbackBaselineState
        {
            get
            {
                // Reads the stored name on every get, with no caching, passing Init's name as the
                // third argument.
                string fbs = SettingsRegistryHelper.GetRegistryValue(SettingsRegistryHelper.StorageSection.Common, nameof(FallbackBaselineState), nameof(FallbackBaselineState.Init));
                FallbackBaselineState toBaselineState;
                // The parse result is ignored, so on failure toBaselineState keeps
                // default(FallbackBaselineState), which is None; "Prepard" yields None. Parsing is
                // case-sensitive, and a numeric string also parses, so "5" gives Prepared.
                Enum.TryParse(fbs, out toBaselineState);
                return toBaselineState;
            }
            set
            {
                // Only the three request states and ReconfigureRequired are written; assigning
                // any other state is silently ignored, so those can only appear through the
                // registry itself.
                switch (value)
                {
                    case FallbackBaselineState.TransferRequest:
                    case FallbackBaselineState.ReplaceRequest:
                    case FallbackBaselineState.CreateRequest:
                    case FallbackBaselineState.ReconfigureRequired:
                        SettingsRegistryHelper.SetRegistryValue(SettingsRegistryHelper.StorageSection.Common, nameof(FallbackBaselineState), value.ToString());
                        SettingsRegistryHelper.FlushRegistry();
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
