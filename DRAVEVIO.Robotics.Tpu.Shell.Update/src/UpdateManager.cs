using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Tpu.Common;
using DRAVEVIO.Robotics.Tpu.Logging.Abstractions;
using DRAVEVIO.Robotics.Tpu.Shell.Installer.Message;
using RobotStudio.Services.RobApi.Transport.FileTransfer;

namespace DRAVEVIO.Robotics.Tpu.Shell.Update
{
    /// <summary>
    /// Finds, filters, installs, reverts and removes the pendant's updates, and keeps what is
    /// installed in the history. Folders and names come from the shell's settings.
    /// </summary>
    public class UpdateManager : IDisposable
    {
        private const string _fpAppId = "DRAVEVIORobotics.FlexPendant";
        private const string _previousSuffix = ".Previous";
        private const string _removedSuffix = ".Removed";
        private readonly PlatformSettings _settings = SettingsManager.Settings;
        private readonly ILogger _logger;
        private UpdateHistory _history = new UpdateHistory();

        public UpdateManager(IRobFileTransfer fileTransfer, ILogger logger)
        {
            FileTransfer = fileTransfer;
            _logger = logger;
        }

        /// <summary>
        /// Reads the controller's files; null when controller updates are off.
        /// </summary>
        public static IRobFileTransfer FileTransfer { get; set; }

        private string HistoryFile => Path.Combine(_settings.HistoryFolderFull, "UpdateHistory.json");

        public void Init()
        {
            Directory.CreateDirectory(_settings.LocalUpdateFolderFull);
            Directory.CreateDirectory(_settings.HistoryFolderFull);
            if (File.Exists(HistoryFile))
                _history = JsonSerializer.Deserialize<UpdateHistory>(File.ReadAllText(HistoryFile));
        }

        /// <summary>
        /// The version the history holds for the id, 0.0 when none.
        /// </summary>
        public Version GetInstalledVersion(string id)
        {
            return _history.History.TryGetValue(id, out HistoryItem item) && Version.TryParse(item.Version, out Version version) ? version : new Version();
        }

        /// <summary>
        /// As GetInstalledVersion(id); the OS image's version is the one the device records.
        /// </summary>
        public Version GetInstalledVersion(string id, UpdateType type)
        {
            return type == UpdateType.OSImage ? RegistryHelper.GetOsImageVersion() : GetInstalledVersion(id);
        }

        /// <summary>
        /// The updates of the XML files in the USB stick's folder, and unless usbOnly, those of
        /// each remote path on the controller, downloaded into the local update folder first.
        /// </summary>
        public async Task<IList<UpdateInfo>> GetUpdates(bool controllerAccess, bool usbOnly)
        {
            var updates = new List<UpdateInfo>();
            string usbFolder = _settings.UsbUpdates ? FileHelper.GetUsbFolder(_settings.UsbRootFolder) : null;
            if (usbFolder != null)
                updates.AddRange(ReadUpdates(usbFolder, "USB", null));

            if (!usbOnly && _settings.ControllerUpdates && controllerAccess && FileTransfer != null)
            {
                foreach (string remotePath in _settings.RemotePaths)
                {
                    string localFolder = Path.Combine(_settings.LocalUpdateFolderFull, remotePath);
                    try
                    {
                        if (Directory.Exists(localFolder))
                            FileHelper.DeleteDirectory(new DirectoryInfo(localFolder));
                        await Download(remotePath, localFolder).ConfigureAwait(false);
                    }
                    catch (HttpRequestException e)
                    {
                        _logger.Warning(e, $"No updates read from the controller's {remotePath}");
                        continue;
                    }
                    updates.AddRange(ReadUpdates(localFolder, "Controller", remotePath));
                }
            }
            return updates;
        }

        private List<UpdateInfo> ReadUpdates(string folder, string source, string remotePath)
        {
            var updates = new List<UpdateInfo>();
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                try
                {
                    foreach (UpdateInfo update in RobUpdateParser.GetUpdateInfoFromXml(XDocument.Load(file)))
                    {
                        update.Path = Path.GetFullPath(Path.Combine(folder, update.PathTrimmed));
                        update.Source = source;
                        update.RemotePath = remotePath;
                        update.InstalledVersion = GetInstalledVersion(update.Id, update.UpdateType);
                        updates.Add(update);
                    }
                }
                catch (XmlException e)
                {
                    _logger.Warning(e, $"Update file {file} not valid");
                }
            }
            return updates;
        }

        private static async Task Download(string remoteFolder, string localFolder)
        {
            Directory.CreateDirectory(localFolder);
            foreach (RobFileEntry entry in await FileTransfer.GetDirectoryContentsAsync(remoteFolder).ConfigureAwait(false))
            {
                string remote = remoteFolder + "/" + entry.Name;
                string local = Path.Combine(localFolder, entry.Name);
                if (entry.IsDirectory)
                    await Download(remote, local).ConfigureAwait(false);
                else
                    await FileTransfer.DownloadFileAsync(remote, local).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The updates newer than what is installed, or forced; one for the pendant only is left
        /// out elsewhere.
        /// </summary>
        public IEnumerable<UpdateInfo> FilterUpdates(IEnumerable<UpdateInfo> updates)
        {
            return updates.Where(u => (u.Force || u.Version > GetInstalledVersion(u.Id, u.UpdateType))
                                      && (!u.InstallOnTpuOnly || DeviceHelper.IsRunOnTpu)).ToList();
        }

        /// <summary>
        /// Whether the USB stick's folder holds M10.AutoUpdate: install every update unasked.
        /// </summary>
        public Task<bool> GetAutoUpdateActive() => Task.Run(() => FileHelper.IsFilePresentInFolder("M10.AutoUpdate", _settings.UsbRootFolder));

        /// <summary>
        /// Whether the USB stick's folder holds M10.IgnoreUpdates: install nothing.
        /// </summary>
        public Task<bool> GetIgnoreUpdateActive() => Task.Run(() => FileHelper.IsFilePresentInFolder("M10.IgnoreUpdates", _settings.UsbRootFolder));

        /// <summary>
        /// Whether the SHA-256 of the installation file is the update's checksum (hex, any case);
        /// false when either is missing.
        /// </summary>
        public async Task<bool> VerifyChecksum(UpdateInfo update)
        {
            string file = string.IsNullOrEmpty(update.InstallationFilePath) ? null : Path.Combine(update.Path, update.InstallationFilePath);
            if (string.IsNullOrWhiteSpace(update.Checksum) || file == null || !File.Exists(file))
                return false;

            using FileStream stream = File.OpenRead(file);
            byte[] hash = await SHA256.HashDataAsync(stream).ConfigureAwait(false);
            return Convert.ToHexString(hash).Equals(update.Checksum.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Installs the updates in order until cancelled (an OS image's install comes without a
        /// cancellation source). The pendant's own components are copied into their folders; the
        /// installer program carries out the rest. When the UpdateShell was replaced, shutdown(0)
        /// lets the new version start.
        /// </summary>
        public async Task InstallUpdates(List<UpdateInfo> updates, Func<UpdateProgress, Task> progress, Action<int> shutdown, CancellationTokenSource cancellation)
        {
            bool updateShellReplaced = false;
            for (int i = 0; i < updates.Count && cancellation?.IsCancellationRequested != true; i++)
            {
                UpdateInfo update = updates[i];
                uint percent = (uint)(100 * i / updates.Count);
                _logger.Information($"Installing {update}");
                await progress(new UpdateProgress($"Installing {update}", percent, false, update)).ConfigureAwait(false);
                bool installed;
                try
                {
                    string componentFolder = ComponentFolder(update.UpdateType);
                    installed = componentFolder != null
                        ? ReplaceComponent(update, componentFolder)
                        : await RunInstaller(update, percent, progress, "-installationFile", update.InstallationFilePath ?? string.Empty,
                            "-updateFolder", update.Path, "-parameters", update.Parameters ?? string.Empty).ConfigureAwait(false) == 0;
                }
                catch (Exception e) when (e is not M10Exception)
                {
                    _logger.Error(e, $"Installing {update} failed");
                    installed = false;
                }

                if (!installed)
                {
                    _logger.Error($"Installing {update} failed");
                    await progress(new UpdateProgress($"Installing {update} failed", percent, false, update)).ConfigureAwait(false);
                    continue;
                }

                _history.History[update.Id] = new HistoryItem { Id = update.Id, Version = update.Version.ToString(), InstallDate = DateTime.Now };
                SaveHistory();
                updateShellReplaced |= update.UpdateType == UpdateType.UpdateShell;
                if (update.RequiresRestart)
                    DeviceHelper.SetRestartDeviceEvent();
                await progress(new UpdateProgress($"{update} installed", (uint)(100 * (i + 1) / updates.Count), false, update)).ConfigureAwait(false);
            }

            if (cancellation?.IsCancellationRequested == true)
                _logger.Information("Installing updates cancelled");
            if (updateShellReplaced)
                shutdown(0);
        }

        private string ComponentFolder(UpdateType type) => type switch
        {
            UpdateType.Installer => _settings.InstallerFolderFull,
            UpdateType.UpdateShell => _settings.UpdateShellFolderFull,
            UpdateType.WinShell => Path.GetDirectoryName(_settings.WinShellPathFull),
            _ => null,
        };

        /// <summary>
        /// Moves the component's present files to the previous version's folder (they may be running,
        /// so they are not written over) and copies the update in. A failed copy puts the previous
        /// back; when that fails too, the component is broken and the shell cannot go on.
        /// </summary>
        private bool ReplaceComponent(UpdateInfo update, string folder)
        {
            string previous = folder + _previousSuffix;
            if (Directory.Exists(folder))
            {
                DeleteDirectoryIfPresent(folder + _removedSuffix);
                DeleteDirectoryIfPresent(previous);
                FileHelper.MoveFiles(folder, previous);
                if (_history.History.TryGetValue(update.Id, out HistoryItem replaced))
                    _history.History[update.Id + _previousSuffix] = replaced;
                else
                    _history.History.Remove(update.Id + _previousSuffix);
            }

            try
            {
                FileHelper.DirectoryCopy(update.Path, folder, true, true);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Copying {update} failed, putting the previous version back");
                try
                {
                    if (Directory.Exists(previous))
                        FileHelper.DirectoryCopy(previous, folder, true, true);
                }
                catch (Exception restoreError)
                {
                    throw new M10Exception($"{update} could neither be installed nor put back", true, restoreError);
                }
                return false;
            }
        }

        /// <summary>
        /// Has the installer program remove the pendant app; gives its exit code.
        /// </summary>
        public async Task<int> RemoveFpApp()
        {
            int exitCode = await RunInstaller(null, 0, null, "-removePackage", _fpAppId).ConfigureAwait(false);
            if (exitCode == 0 && _history.History.Remove(_fpAppId))
                SaveHistory();
            return exitCode;
        }

        public bool RevertToPrevInstaller() => Revert("TPU.Installer", _settings.InstallerFolderFull);

        public bool RevertToPrevUpdateShell() => Revert("TPU.UpdateShell", _settings.UpdateShellFolderFull);

        /// <summary>
        /// Puts the kept previous version back, folder and history; false when none is kept. The present
        /// files may be running, so they are moved to a folder beside, which the next replace or
        /// revert clears.
        /// </summary>
        private bool Revert(string id, string folder)
        {
            string previous = folder + _previousSuffix;
            if (!Directory.Exists(previous))
                return false;

            try
            {
                DeleteDirectoryIfPresent(folder + _removedSuffix);
                FileHelper.MoveFiles(folder, folder + _removedSuffix);
                FileHelper.MoveFiles(previous, folder);
                FileHelper.DeleteDirectory(new DirectoryInfo(previous));
                _history.History.Remove(id);
                if (_history.History.Remove(id + _previousSuffix, out HistoryItem item))
                    _history.History[id] = item;
                SaveHistory();
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Reverting {id} failed");
                return false;
            }
        }

        private static void DeleteDirectoryIfPresent(string folder)
        {
            if (Directory.Exists(folder))
                FileHelper.DeleteDirectory(new DirectoryInfo(folder));
        }

        /// <summary>
        /// Runs the installer program for one action while listening on the pipe, and passes each
        /// of its messages on as progress; gives its exit code. Without the installer program the
        /// shell cannot go on.
        /// </summary>
        private async Task<int> RunInstaller(UpdateInfo update, uint percent, Func<UpdateProgress, Task> progress, params string[] arguments)
        {
            string installer = Path.Combine(_settings.InstallerFolderFull, _settings.InstallerFileName);
            if (!File.Exists(installer))
                throw new M10Exception($"The installer {installer} is missing", true);

            using var pipe = new NamedPipeServerStream(_settings.PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var startInfo = new ProcessStartInfo(installer) { UseShellExecute = false, WorkingDirectory = _settings.InstallerFolderFull };
            foreach (string argument in arguments)
                startInfo.ArgumentList.Add(argument);
            using Process process = Process.Start(startInfo);
            using var exited = new CancellationTokenSource();
            // A connection the installer made before it exited may not have been accepted yet:
            // it is given a second before the shell stops waiting.
            Task exit = process.WaitForExitAsync().ContinueWith(t => exited.CancelAfter(1000), TaskScheduler.Default);
            try
            {
                await pipe.WaitForConnectionAsync(exited.Token).ConfigureAwait(false);
                using var reader = new StreamReader(pipe);
                string line;
                while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                {
                    InstallerMessage message = JsonSerializer.Deserialize<InstallerMessage>(line);
                    _logger.Information($"Installer: {message}");
                    if (progress != null)
                        await progress(new UpdateProgress(message.Message, percent, true, update)).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Warning("The installer ended without connecting to the shell");
            }

            await exit.ConfigureAwait(false);
            _logger.Information($"The installer exited with code {process.ExitCode}");
            return process.ExitCode;
        }

        private void SaveHistory()
        {
            FileHelper.CreateFileNoBuffering(JsonSerializer.Serialize(_history, new JsonSerializerOptions { WriteIndented = true }), HistoryFile);
        }

        public void Dispose()
        {
            FileTransfer?.Dispose();
            FileTransfer = null;
        }
    }
}
