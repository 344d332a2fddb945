/*
 * Holds the platform configuration: folder and file names, update switches, controller connection
 * values, the pipe and account names, and the language. Most of these properties round-trip
 * through settings.json. Members marked JsonIgnore never reach the JSON. SettingsManager assigns
 * RootFolder after loading, and the *Full properties join it to the relative folders. The two
 * fallback-baseline properties hold no value in the object; every access reads or writes the
 * registry through SettingsRegistryHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;
using DRAVEVIO.Robotics.Tpu.Logging;
using Microsoft.Win32;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    public class PlatformSettings
    {
        public string LocalUpdateFolder { get; set; }
        public string UpdateShellFolder { get; set; }

        public string InstallerFolder { get; set; }
        public string HistoryFolder { get; set; }

        public string WinShellPath { get; set; }
        public string UpdateShellFileName { get; set; }
        public string InstallerFileName { get; set; }

        public bool UsbUpdates { get; set; }
        public string UsbRootFolder { get; set; }
        public string FpProcotolLaunchStr { get; set; }
        public string FpProcessName { get; set; }

        public bool ControllerUpdates { get; set; }
        public string RwsAddress { get; set; }
        public string RwsUser { get; set; }
        public string RwsPassword { get; set; }
        public IList<string> RemotePaths { get; set; }

        public string PipeName { get; set; }
        public string InstallerUserAccountName { get; set; }
        public string Language { get; set; }

        /// <summary>
        /// Excluded from JSON, so a deserialized object has this null until the loader assigns it.
        /// Every *Full property depends on it, and Path.Combine throws on a null argument.
        /// </summary>
        [JsonIgnore]
        public string RootFolder { get; set; }

        /// <summary>
        /// Path.Combine drops RootFolder when the relative value is itself rooted. For example,
        /// RootFolder "C:\R" with "Inbox" gives "C:\R\Inbox", but an absolute path in the JSON is
        /// used as it stands.
        /// </summary>
        [JsonIgnore]
        public string LocalUpdateFolderFull => System.IO.Path.Combine(RootFolder, LocalUpdateFolder);

        [JsonIgnore]
        public string UpdateShellFolderFull => System.IO.Path.Combine(RootFolder, UpdateShellFolder);
        [JsonIgnore]
        public string HistoryFolderFull => System.IO.Path.Combine(RootFolder, HistoryFolder);
        [JsonIgnore]
        public string WinShellPathFull => System.IO.Path.Combine(RootFolder, WinShellPath);
        [JsonIgnore]
        public string InstallerFolderFull => Path.Combine(RootFolder, InstallerFolder);
        [JsonIgnore]
        public string StoredDataFolderFull => System.IO.Path.Combine(RootFolder, "StoredData");
        [JsonIgnore]
        public bool FpProcotolLaunchStrIsCustom
        {
            get
            {
                // Null, empty or whitespace counts as not custom.
                if (string.IsNullOrWhiteSpace(FpProcotolLaunchStr))
                    return false;

                // A value ending in a colon, like the default "flexpendant:", is not custom.
                // Anything else, such as "flexpendant:open", returns true.
                return !FpProcotolLaunchStr.EndsWith(":", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        ///
        /// Name:           FallbackBaselineState
        ///
        /// Description:    Holds the state of the fallback system in the behaviors
        ///
        /// </summary>
        [JsonIgnore]
        public string FallbackBaselineState {
            get
            {
                // Read from the registry Common section on every access rather than from the JSON,
                // with "Init" passed as the default.
                return SettingsRegistryHelper.GetRegistryValue( SettingsRegistryHelper.StorageSection.Common, nameof( FallbackBaselineState ), "Init" );
            }
            set
            {
                // The comparison ignores case, so a value differing only in case, such as "init"
                // against "Init", writes nothing.
                if( !FallbackBaselineState.Equals( value, StringComparison.OrdinalIgnoreCase ) )
                {
                    SettingsRegistryHelper.SetRegistryValue( SettingsRegistryHelper.StorageSection.Common, nameof( FallbackBaselineState ), value );
                    // FlushRegistry follows the write, a step the count setter does not take.
                    SettingsRegistryHelper.FlushRegistry();
                }
            }
        }

        /// <summary>
        ///
        /// Name:           FallbackBaselineRecoverCount
        ///
        /// Description:    Holds the count of the number of times Automatic recovery of fallback was tried
        ///
        /// </summary>
        [JsonIgnore]
        public int FallbackBaselineRecoverCount
        {
            get
            {
                // 0 is passed as the default, so callers see 0 before any value has been written.
                int recoverCount = SettingsRegistryHelper.GetRegistryValue( SettingsRegistryHelper.StorageSection.Common, nameof( FallbackBaselineRecoverCount), 0 );

                return recoverCount;
            }
            set
            {
                // Writes only when the value changes, like the state setter.
                if( FallbackBaselineRecoverCount != value )
                {
                  SettingsRegistryHelper.SetRegistryValue( SettingsRegistryHelper.StorageSection.Common, nameof( FallbackBaselineRecoverCount), value );
                }
            }
        }


    }
}
