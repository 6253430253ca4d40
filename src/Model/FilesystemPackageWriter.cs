using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System;

namespace PSADTPackageWizard.Model
{
    // the package writer is responsible for creating an installable package structure
    // of the package model on the underlying filesystem.
    // this class maintains its own set of logic against the package model and combines
    // it with zero input from the package core class. (orthogonality)
    public class FilesystemPackageWriter : IPackageWriter
    {
        // writes the package into its own location
        public void Write(Package package)
        {
            // A rename or a move is detected by comparing the model against the folder the package
            // was last written to. The name is compared with the folder name, and the folder path
            // with the identity path.
            bool nameHasChanged = package.PackageName != package.Directory.Name;
            bool locationHasChanged = package.Directory.FullName != package.Identity.Path;

            if (nameHasChanged || locationHasChanged)
            {
                var oldPath = package.Identity.Path;
                var newPath = package.Container.Directory.FullName;

                // When only the letter case of the name changed, the new folder may be the old one
                // on a case-insensitive file system. The old folder is moved aside first, and the
                // model's paths into it follow, so it is still the copy source.
                if (string.Equals(Path.Combine(newPath, package.PackageName), oldPath, StringComparison.OrdinalIgnoreCase))
                {
                    var movedPath = oldPath + ".renaming";
                    Directory.Move(oldPath, movedPath);
                    Func<string, string> moved = path => path.StartsWith(oldPath) ? movedPath + path.Substring(oldPath.Length) : path;
                    package.Files = new ObservableCollection<FileInfo>(package.Files.Select(file => new FileInfo(moved(file.FullName))));
                    package.SupportFiles = new ObservableCollection<FileInfo>(package.SupportFiles.Select(file => new FileInfo(moved(file.FullName))));
                    package.Directories = new ObservableCollection<DirectoryInfo>(package.Directories.Select(directory => new DirectoryInfo(moved(directory.FullName))));
                    package.Toolkit = new PSADToolkit(moved(package.Toolkit.Directory.FullName));
                    oldPath = movedPath;
                }

                // The full write must come before the delete. After a previous write the toolkit,
                // files and folders in the model point into the old package folder, so they are
                // the copy sources.
                this.Write(package, newPath);
                Directory.Delete(oldPath, true);
                return;
            }

            // write content in the already existing location
            this.UpdatePackageContent(package);
            // The script and release notes come after the content sync because the release notes
            // summary reads the Files folder as it is on disk.
            this.WritePackageDeploymentScript(package);
            this.SaveReleaseNotesTo(package);
        }

        public void Write(Package package, string location)
        {
            var targetLocation = new DirectoryInfo(location);

            // This must run first because it sets package.Directory, which every later step builds
            // its paths from.
            this.CreatePackageHusk(package, targetLocation);
            // The toolkit is copied before the content so that Files and SupportFiles exist and
            // Toolkit points at the new package when the support files check runs.
            this.CopyToolkitToPackage(package);
            this.CopyPackageContent(package);
            this.WritePackageDeploymentScript(package);
            this.SaveReleaseNotesTo(package);
        }

        // directory which serves as the package and which will contain all other
        // content. in that way, the package can be copied and packed with other tools.
        private void CreatePackageHusk(Package package, DirectoryInfo targetLocation)
        {
            if (!targetLocation.Exists)
            {
                targetLocation.Create();
            }

            // CreateSubdirectory also succeeds when the folder already exists, so an existing
            // folder with the package name is reused.
            var packageRootLocation = targetLocation.CreateSubdirectory(package.PackageName);
            package.Directory = packageRootLocation;
        }

        // copies all ToolkitCache toolkit content which are not releated to the source files
        // to the the new created package
        private void CopyToolkitToPackage(Package package)
        {
            string filePath = "";
            const bool overwriteFiles = true;

            foreach (FileInfo file in package.Toolkit.Directory.GetFiles())
            {
                filePath = Path.Combine(package.Directory.FullName, file.Name);
                file.CopyTo(filePath, overwriteFiles);
            }

            foreach (DirectoryInfo directory in package.Toolkit.Directory.GetDirectories())
            {
                var directoryCreatedInPackage = package.Directory.CreateSubdirectory(directory.Name);
                // Files and SupportFiles are created empty and are filled from the package model,
                // not from the toolkit. Only the top-level files of each other toolkit folder are
                // copied; deeper folders are not.
                if (directoryCreatedInPackage.Name == "Files" || directoryCreatedInPackage.Name == "SupportFiles") continue;

                // every file because the directory above contains no files yet
                foreach (FileInfo file in directory.GetFiles())
                {
                    filePath = Path.Combine(directoryCreatedInPackage.FullName, file.Name);
                    file.CopyTo(filePath, overwriteFiles);
                }
            }

            // From here on the toolkit is the package folder itself, so a later rewrite to a new
            // location copies the toolkit from this package.
            var migratedToolkit = new PSADToolkit(package.Directory.FullName);
            package.Toolkit = migratedToolkit;
        }

        // copies all original and user added content to the place of the application files
        private void CopyPackageContent(Package package)
        {
            this.CopyPackageFiles(package);
            this.CopyPackageSupportFiles(package);
            this.CopyPackageDirectories(package);
        }

        // this is the actual application files
        private void CopyPackageFiles(Package package)
        {
            string filePath = "";
            const bool overwriteFiles = true;
            var filesLocation = Path.Combine(package.Directory.FullName, "Files");

            // Files may already exist when the toolkit provides it, so it is only created here
            // when needed.
            if (package.Files.Count > 0 && !Directory.Exists(filesLocation)) Directory.CreateDirectory(filesLocation);

            var copiedFiles = new List<FileInfo>();
            foreach (FileInfo file in package.Files)
            {
                filePath = Path.Combine(filesLocation, file.Name);

                // When two model files share a name, only the first is copied, and only copied
                // files end up in the new model list.
                if (!File.Exists(filePath))
                {
                    file.CopyTo(filePath, overwriteFiles);
                    copiedFiles.Add(new FileInfo(filePath));
                }
            }

            package.Files = new ObservableCollection<FileInfo>(copiedFiles);
        }

        // support files are only copied if the toolkit provides a support files directory
        private void CopyPackageSupportFiles(Package package)
        {
            string filePath = "";
            const bool overwriteFiles = true;
            var supportFilesLocation = Path.Combine(package.Directory.FullName, "SupportFiles");

            // Without a SupportFiles folder in the toolkit, nothing is copied and the model keeps
            // its original paths.
            if (package.SupportFiles.Count > 0 && package.Toolkit.HasSupportFilesDirectory)
            {
                var copiedFiles = new List<FileInfo>();
                foreach (FileInfo supportFile in package.SupportFiles)
                {
                    filePath = Path.Combine(supportFilesLocation, supportFile.Name);

                    if (!File.Exists(filePath))
                    {
                        supportFile.CopyTo(filePath, overwriteFiles);
                        copiedFiles.Add(new FileInfo(filePath));
                    }
                }

                package.SupportFiles = new ObservableCollection<FileInfo>(copiedFiles);
            }
        }

        // this are actual nested folders in the file folder. they will create the correct install paths.
        private void CopyPackageDirectories(Package package)
        {
            string dirPath = "";
            const bool overwriteFiles = true;
            const bool copySubDirs = true;
            var copiedDirs = new ObservableCollection<DirectoryInfo>();
            var filesLocation = Path.Combine(package.Directory.FullName, "Files");

            foreach (DirectoryInfo source in package.Directories)
            {
                dirPath = Path.Combine(filesLocation, source.Name);

                // A folder whose name already exists under Files is skipped and left out of the
                // model list.
                if (!Directory.Exists(dirPath))
                {
                    FileService.CopyDirectory(source.FullName, dirPath, copySubDirs, overwriteFiles);
                    copiedDirs.Add(new DirectoryInfo(dirPath));
                }
            }

            package.Directories = copiedDirs;
        }

        // writes changes in the structure of the content back to the package model / list
        private void UpdatePackageContent(Package package)
        {
            // Files are synced before directories, so the empty-parent check in UpdateDirectories
            // sees the folder after file deletions.
            this.UpdateFiles(package);
            this.UpdateSupportFiles(package);
            this.UpdateDirectories(package);
        }

        private void UpdateFiles(Package package)
        {
            // The combination of all files in the model
            var newFiles = new List<FileInfo>();
            var filesToDelete = new List<FileInfo>();
            var filesLocation = new DirectoryInfo(Path.Combine(package.Directory.FullName, "Files"));

            // You can't copy something to a directory that doesn't exist
            if (!filesLocation.Exists) filesLocation.Create();

            // bugfix #19:
            // retrieve only the files in the folder which are no subfolders
            FileInfo[] currentFilesInContainer = filesLocation.GetFiles("*", SearchOption.TopDirectoryOnly);
            foreach (FileInfo file in currentFilesInContainer)
            {
                bool fileStillHere = false;
                foreach (var packageFile in package.Files)
                {
                    // Matching uses the full path. Only model entries that already point inside
                    // Files count as present; any other path is treated as a new file.
                    if (packageFile.FullName == file.FullName)
                    {
                        fileStillHere = true;
                        break;
                    }
                }

                if (!fileStillHere)
                {
                    filesToDelete.Add(file);
                }
                    
            }


            // Find the new files which should be added.
            foreach (FileInfo fileInModel in package.Files)
            {
                bool fileAlreadyHere = false;
                foreach (FileInfo file in currentFilesInContainer)
                {
                    if (fileInModel.FullName == file.FullName)
                    {
                        fileAlreadyHere = true;
                        break;
                    }
                }

                if (!fileAlreadyHere)
                {
                    newFiles.Add(fileInModel);
                }
            }

            // The files that are kept already point inside Files and need no copy.
            var updatedFiles = package.Files.Where(file => !newFiles.Contains(file)).ToList();
            // Deletions run before copies. CopyTo without overwrite throws if the target name
            // still exists, so a new file can reuse the name of a removed one, but not the name of
            // a kept one.
            foreach (FileInfo file in filesToDelete)
            {
                file.Delete();
            }

            // Copy the new files.
            foreach (FileInfo file in newFiles)
            {
                string path = Path.Combine(filesLocation.FullName, file.Name);
                file.CopyTo(path);
                updatedFiles.Add(new FileInfo(path));
            }

            // Update the package model with new internal package file locations
            package.Files = new ObservableCollection<FileInfo>(updatedFiles);
        }

        private void UpdateSupportFiles(Package package)
        {
            // Support files are only synced when the toolkit has a SupportFiles folder.
            if (!package.Toolkit.HasSupportFilesDirectory) return;

            // The combination of all files in the model
            var newFiles = new List<FileInfo>();
            var filesToDelete = new List<FileInfo>();
            // This assumes the package contains SupportFiles whenever the toolkit reports one.
            // Indexing the empty result throws otherwise.
            var filesLocation = package.Directory.GetDirectories("SupportFiles")[0];

            // bugfix #19:
            // retrieve only the files in the folder which are no subfolders
            FileInfo[] currentFilesInContainer = filesLocation.GetFiles("*", SearchOption.TopDirectoryOnly);
            foreach (FileInfo file in currentFilesInContainer)
            {
                bool fileStillHere = false;
                foreach (var packageFile in package.SupportFiles)
                {
                    // As in UpdateFiles, matching uses the full path, so a model entry from outside
                    // the package replaces a file of the same name.
                    if (packageFile.FullName == file.FullName)
                    {
                        fileStillHere = true;
                        break;
                    }
                }

                if (!fileStillHere)
                    filesToDelete.Add(file);
            }


            // Find the new files which should be added.
            foreach (FileInfo fileInModel in package.SupportFiles)
            {
                bool fileAlreadyHere = false;
                foreach (FileInfo file in currentFilesInContainer)
                {
                    if (fileInModel.FullName == file.FullName)
                    {
                        fileAlreadyHere = true;
                        break;
                    }
                }

                if (!fileAlreadyHere)
                {
                    newFiles.Add(fileInModel);
                }
            }

            var updatedFiles = package.SupportFiles.Where(file => !newFiles.Contains(file)).ToList();
            foreach (FileInfo file in filesToDelete)
            {
                file.Delete();
            }

            // Copy the new files.
            foreach (FileInfo file in newFiles)
            {
                string path = Path.Combine(filesLocation.FullName, file.Name);
                file.CopyTo(path);
                updatedFiles.Add(new FileInfo(path));
            }

            // Update the package model with new internal package file locations
            package.SupportFiles = new ObservableCollection<FileInfo>(updatedFiles);
        }

        private void UpdateDirectories(Package package)
        {
            // The combination of all files in the model
            var newDirectories = new List<DirectoryInfo>();
            var directoriesToDelete = new List<DirectoryInfo>();
            var updatedDirectories = new List<DirectoryInfo>();
            var filesLocation = new DirectoryInfo(Path.Combine(package.Directory.FullName, "Files"));

            // You can't copy something to a directory that doesn't exist
            if (!filesLocation.Exists) filesLocation.Create();

            DirectoryInfo[] currentDirectoriesInContainer = filesLocation.GetDirectories("*", SearchOption.TopDirectoryOnly);
            foreach (DirectoryInfo directory in currentDirectoriesInContainer)
            {
                bool directoryStillHere = false;
                foreach (var packageDirectory in package.Directories)
                {
                    if (packageDirectory.FullName == directory.FullName)
                    {
                        directoryStillHere = true;
                        break;
                    }
                }

                if (!directoryStillHere)
                    directoriesToDelete.Add(directory);
            }


            // Find the new Directories which should be added.
            foreach (DirectoryInfo directoryInModel in package.Directories)
            {
                bool directoryAlreadyHere = false;

                // skip deeper folders (e.g. after file install)
                if (directoryInModel.FullName.StartsWith(filesLocation.FullName))
                {
                    continue;
                }

                // look in the current directory files list if the name of the file is equal
                foreach (DirectoryInfo directory in currentDirectoriesInContainer)
                {
                    if (directoryInModel.FullName == directory.FullName)
                    {
                        directoryAlreadyHere = true;
                        break;
                    }
                }

                if (!directoryAlreadyHere)
                {
                    newDirectories.Add(directoryInModel);
                }
            }

            updatedDirectories = package.Directories.Where(file => !newDirectories.Contains(file)).ToList();
            foreach (DirectoryInfo directory in directoriesToDelete)
            {
                directory.Delete(true);

                // The deleted folders all sit directly under Files, so this parent is Files
                // itself. Files is removed when it ends up empty, but the package root never is.
                if (directory.Parent.GetFiles().Length == 0 && directory.Parent.GetDirectories().Length == 0 && directory.Parent.FullName != package.Directory.FullName)
                    directory.Parent.Delete(true);
            }

            // Copy the new files.
            foreach (DirectoryInfo directory in newDirectories)
            {
                string path = Path.Combine(filesLocation.FullName, directory.Name);
                // overwriteFiles is false here, unlike the first write. The target name was
                // checked against the current folders above.
                FileService.CopyDirectory(directory.FullName, path, copySubDirs: true, overWrite: false);
                updatedDirectories.Add(new DirectoryInfo(path));
            }


            // Update the package model with new internal package file locations
            package.Directories = new ObservableCollection<DirectoryInfo>(updatedDirectories);
        }

        // writes the deployment script code of the package next to the toolkit files
        private void WritePackageDeploymentScript(Package package)
        {
            // The script takes the template's file name, so it replaces the template copy placed
            // in the package root by the toolkit copy.
            var scriptFilePath = Path.Combine(package.Directory.FullName, package.Toolkit.DeploymentScriptTemplateFile.Name);
            // The UTF-8 byte order mark lets Windows PowerShell read non-ASCII characters
            // correctly. Without it such files are read in the ANSI code page.
            File.WriteAllText(scriptFilePath, package.DeploymentScript.ScriptCode, new UTF8Encoding(true));
        }

        // saves the release notes of the user together with the auto-generated release notes in the package
        private void SaveReleaseNotesTo(Package package)
        {
            var releaseNotesFilePath = Path.Combine(package.Directory.FullName, "ReleaseNotes.txt");
            var releaseNotes = "";

            package.GeneratedReleaseNotes = CreatePackageFileStructureSummary(package);

            // The generated part is rebuilt from disk on every save and appended after the user's
            // text. The whole file is overwritten each time.
            releaseNotes = package.ReleaseNotes + package.GeneratedReleaseNotes;

            File.WriteAllText(releaseNotesFilePath, releaseNotes);
        }

        // creating a little file list with versions of the added application files
        // no special collection will be found useful to the end user therefore no serialization is provided
        private string CreatePackageFileStructureSummary(Package package)
        {
            var packageFileStructure = "";

            // With no files and no folders the summary is empty, so the release notes contain only
            // the user's text.
            if (package.Files.Count == 0 && package.Directories.Count == 0) return packageFileStructure;

            // This requires a Files folder in the package; indexing the empty result throws
            // otherwise. "*.*" also matches files without an extension.
            FileInfo[] allFilesInPackage = package.Directory.GetDirectories("Files")[0].GetFiles("*.*", SearchOption.AllDirectories);
            packageFileStructure = "#----------------------------Automatic generated-----------------------------#" + Environment.NewLine;
            packageFileStructure += "Package files:" + Environment.NewLine + Environment.NewLine;

            foreach (FileInfo file in allFilesInPackage)
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(file.FullName);

                // This makes the path relative to Files. For example, "C:\Pkg\App\Files\bin\a.dll"
                // becomes "\bin\a.dll".
                packageFileStructure += file.FullName.Replace(package.Directory.FullName + "\\Files", "");

                if (versionInfo.FileDescription != null && !versionInfo.FileDescription.Equals(string.Empty))
                    packageFileStructure += " | " + versionInfo.FileDescription;

                packageFileStructure += Environment.NewLine;

                // The time is formatted in the current culture of the writing thread.
                packageFileStructure += "---> File time: " + file.LastWriteTime.ToString();

                if (versionInfo.FileVersion != null && !versionInfo.FileVersion.Equals(string.Empty))
                    packageFileStructure += " | File version: " + versionInfo.FileVersion;

                if (versionInfo.ProductVersion != null && !versionInfo.ProductVersion.Equals(string.Empty))
                    packageFileStructure += " | Product version: " + versionInfo.ProductVersion;

                if (versionInfo.CompanyName != null && !versionInfo.CompanyName.Equals(string.Empty))
                    packageFileStructure += " | Vendor: " + versionInfo.CompanyName;

                packageFileStructure += Environment.NewLine + Environment.NewLine;
            }

            // The leading blank lines separate the generated block from the user's release notes
            // it is appended to.
            return Environment.NewLine + Environment.NewLine + packageFileStructure + Environment.NewLine;
        }

        public Task WriteAsync(Package package)
        {
            // The write runs on the thread pool, and any exception surfaces through the returned
            // task.
            return Task.Run(() => this.Write(package));
        }

        public Task WriteAsync(Package package, string location)
        {
            return Task.Run(() => this.Write(package, location));
        }
    }
}
