using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DRAVEVIO.Robotics.Tpu.Logging.Core;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    public static class FileHelper
    {
        /// <summary>
        /// Writes through the cache, so the content is on disk when the call returns. A failure is
        /// logged and rethrown.
        /// </summary>
        public static void CreateFileNoBuffering(string content, string fileName)
        {
            var encodedText = Encoding.UTF8.GetBytes(content);
            try
            {
                using var sourceStream = File.Create(fileName, 4096, FileOptions.WriteThrough);
                sourceStream.Write(encodedText, 0, encodedText.Length);
            }
            catch (Exception e)
            {
                Log.Error(e, $"Error creating file {fileName}");
                throw;
            }
        }

        /// <summary>
        /// The removable drives that are ready to be read.
        /// </summary>
        public static IList<DriveInfo> GetUSBDrives()
        {
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady).ToList();
        }

        /// <summary>
        /// The folder of that name at the root of the first USB drive holding it, else null.
        /// </summary>
        public static string GetUsbFolder(string folderName)
        {
            return GetUSBDrives().Select(d => Path.Combine(d.RootDirectory.FullName, folderName)).FirstOrDefault(Directory.Exists);
        }

        public static bool IsFilePresentInFolder(string fileName, string usbFolderName)
        {
            string folder = GetUsbFolder(usbFolderName);
            return folder != null && File.Exists(Path.Combine(folder, fileName));
        }

        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overwriteFiles)
        {
            var source = new DirectoryInfo(sourceDirName);
            if (!source.Exists)
            {
                throw new DirectoryNotFoundException($"Source directory does not exist: {sourceDirName}");
            }

            Directory.CreateDirectory(destDirName);
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(destDirName, file.Name), overwriteFiles);
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subDir in source.GetDirectories())
                {
                    DirectoryCopy(subDir.FullName, Path.Combine(destDirName, subDir.Name), true, overwriteFiles);
                }
            }
        }

        /// <summary>
        /// Moves every file of the folder into the other, keeping their relative paths. A running
        /// program's files can be moved, though not written over or deleted.
        /// </summary>
        public static void MoveFiles(string sourceDirName, string destDirName)
        {
            foreach (string file in Directory.GetFiles(sourceDirName, "*", SearchOption.AllDirectories))
            {
                string destFile = Path.Combine(destDirName, Path.GetRelativePath(sourceDirName, file));
                Directory.CreateDirectory(Path.GetDirectoryName(destFile));
                File.Move(file, destFile, true);
            }
        }

        /// <summary>
        /// Deletes the folder with everything in it, read-only files included.
        /// </summary>
        public static void DeleteDirectory(DirectoryInfo directory)
        {
            foreach (FileInfo file in directory.GetFiles("*", SearchOption.AllDirectories))
            {
                file.Attributes = FileAttributes.Normal;
            }
            directory.Delete(true);
        }
    }
}
