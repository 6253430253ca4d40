/*
 * Lists the library folders that act as containers: every directory below the root, at any depth,
 * that holds no files directly and whose path below the root includes no AppDeployToolkit, Files
 * or SupportFiles folder. Folders that hold files, such as package folders, are skipped, and the
 * root itself is not returned. A null, empty or missing root throws DirectoryNotFoundException,
 * and the async form runs the same scan on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PSADTPackageWizard.Model
{
    public class FilesystemPackageContainerFinder : IPackageContainerFinder
    {
        private const string ALL_FILESYSTEM_OBJECTS = "*";

        public IEnumerable<string> FindAll(string location)
        {
            if (location == null || location == string.Empty || !Directory.Exists(location)) throw new DirectoryNotFoundException("The root package library container doesn't exists!");

            DirectoryInfo packagesLibrary = new DirectoryInfo(location);
            DirectoryInfo[] allDirectories = packagesLibrary.GetDirectories(ALL_FILESYSTEM_OBJECTS, SearchOption.AllDirectories);
            List<string> packageDirectories = allDirectories.Where(dir => DirectoryIsNotToolkitDirectory(dir, packagesLibrary) && DirectoryDoesNotContainFiles(dir)).Select(dir => dir.FullName).ToList();
            return packageDirectories;
        }

        public Task<IEnumerable<string>> FindAllAsync(string location)
        {
            return Task.Run(() => this.FindAll(location));
        }

        private bool DirectoryDoesNotContainFiles(DirectoryInfo dir)
        {
            int filesInDir = dir.GetFiles(ALL_FILESYSTEM_OBJECTS).Length;
            return filesInDir == 0;
        }

        private bool DirectoryIsNotToolkitDirectory(DirectoryInfo dir, DirectoryInfo packagesLibrary)
        {
            // Only the folder names below the library root are tested, each as a whole name.
            string[] folderNames = dir.FullName.Substring(packagesLibrary.FullName.Length).Split(Path.DirectorySeparatorChar);
            // Example: root C:\Lib and folder C:\Lib\Apps\Files\Setup give the names "", "Apps",
            // "Files" and "Setup". "Files" matches, so the folder is left out, while
            // C:\Lib\MyFiles passes because names are compared whole.
            return !folderNames.Contains("AppDeployToolkit") && !folderNames.Contains("Files") && !folderNames.Contains("SupportFiles");
        }
    }
}
