using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi.Transport.FileTransfer
{
    /// <summary>
    /// Reads files from the controller. Paths are relative to its file service, e.g.
    /// "products/FlexPendant".
    /// </summary>
    public interface IRobFileTransfer : IDisposable
    {
        /// <summary>
        /// The files and folders directly in a controller folder.
        /// </summary>
        Task<IList<RobFileEntry>> GetDirectoryContentsAsync(string remoteFolder);

        /// <summary>
        /// Copies a controller file to a local file, replacing it.
        /// </summary>
        Task DownloadFileAsync(string remoteFile, string localFile);
    }

    public record RobFileEntry(string Name, bool IsDirectory);
}
