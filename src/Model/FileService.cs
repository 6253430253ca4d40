/*
 * Wraps the WPF open and save file dialogs and the Windows Forms folder browser, so callers get a
 * FileInfo, a FileInfo array or a DirectoryInfo for the user's choice, or null on cancel. The last
 * chosen paths also stay in the FileName, FileNames and DirectoryName properties for later reads.
 * A static helper copies a directory tree recursively, with optional overwrite.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace PSADTPackageWizard.Model
{

    public sealed class FileService
    {
        public string FileName { get; set; }
        public string[] FileNames { get; set; }

        public string DirectoryName { get; set; }

        public FileInfo SelectFileToOpen(string defaultExtension, string filter)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = defaultExtension;
            openFileDialog.Filter = filter;
            openFileDialog.Multiselect = false;

            // ShowDialog returns a nullable bool whose Value is true only when the user confirms.
            // FileName is copied before the result is checked, so it is updated on cancel too.
            bool? result = openFileDialog.ShowDialog();
            FileName = openFileDialog.FileName;

            return result.Value ? new FileInfo(FileName) : null;
        }

        public FileInfo[] SelectFilesToOpen(string defaultExtension, string filter)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = defaultExtension;
            openFileDialog.Filter = filter;
            openFileDialog.Multiselect = true;

            bool? result = openFileDialog.ShowDialog();
            // FileNames is copied whatever the result, and the returned array holds one FileInfo
            // per selected path, in the dialog's order.
            FileNames = openFileDialog.FileNames;
            if (result.Value)
            {
                var selectedFiles = openFileDialog.FileNames.Select(fn => new FileInfo(fn));
                return selectedFiles.ToArray();
            }
            else
                return null;
        }

        public FileInfo SelectFileToSave(string defaultExtension, string filter)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = defaultExtension;
            saveFileDialog.Filter = filter;

            bool? result = saveFileDialog.ShowDialog();
            // The dialog only picks a path, and no file is created or opened here.
            FileName = saveFileDialog.FileName;

            return result.Value ? new FileInfo(FileName) : null;
        }

        public DirectoryInfo SelectDirectoryToOpen()
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            DialogResult result = folderDialog.ShowDialog();

            // Unlike the file methods, DirectoryName changes only when the user confirms.
            if (result == DialogResult.OK)
            {
                DirectoryName = folderDialog.SelectedPath;
                return new DirectoryInfo(folderDialog.SelectedPath);
            }
            else
                return null;
        }

        public DirectoryInfo SelectNetworkDirectoryToOpen()
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            Type type = folderDialog.GetType();
            // The browser's private rootFolder field is written directly by reflection with the
            // given SpecialFolder value, so browsing starts at that root. The value does not go
            // through the public RootFolder property.
            System.Reflection.FieldInfo fieldInfo = type.GetField("rootFolder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            fieldInfo.SetValue(folderDialog, (Environment.SpecialFolder)18);
            DialogResult result = folderDialog.ShowDialog();

            if (result == DialogResult.OK)
            {
                DirectoryName = folderDialog.SelectedPath;
                return new DirectoryInfo(folderDialog.SelectedPath);
            }
            else
                return null;
        }

        /// <summary>
        /// Copies each file of the source directory into the destination, creating the destination
        /// as needed, then, when copySubDirs is true, recurses into each subdirectory with the same
        /// flags. Example: copying C:\A, which holds x.txt and a folder B, to D:\C gives D:\C\x.txt
        /// and then D:\C\B with B's contents. With overWrite false, an existing destination file
        /// makes CopyTo throw IOException, which stops the copy part-way.
        /// </summary>
        public static void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs = true, bool overWrite = false)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the source directory does not exist, throw an exception.
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory does not exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the file contents of the directory to copy.
            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                // Create the path to the new copy of the file.
                string temppath = Path.Combine(destDirName, file.Name);

                // Copy the file.
                file.CopyTo(temppath, overWrite);
            }

            // If copySubDirs is true, copy the subdirectories.
            if (copySubDirs)
            {

                foreach (DirectoryInfo subdir in dirs)
                {
                    // Create the subdirectory.
                    string temppath = Path.Combine(destDirName, subdir.Name);

                    // Copy the subdirectories.
                    CopyDirectory(subdir.FullName, temppath, copySubDirs, overWrite);
                }
            }
        }
    }
}
