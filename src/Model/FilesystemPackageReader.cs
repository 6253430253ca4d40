/*
 * Builds a Package from its directory on disk. It links the package to a new PackageContainer made
 * for the parent directory, parses the deployment script, derives the name, suffix and type, lists
 * the top-level items in Files and SupportFiles, and splits the release notes. The container
 * created here is a standalone object that holds only this package, not one taken from a
 * repository. The async form runs the same read on the thread pool.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PSADTPackageWizard.Model
{
    public class FilesystemPackageReader : IPackageReader
    {

        public Package Read(string location)
        {
            DirectoryInfo applicationDirectory = new DirectoryInfo(location);
            Package readPackage = new Package(applicationDirectory);

            DirectoryInfo parentsContainerDirectory = applicationDirectory.Parent;
            PackageContainer parentContainer = new PackageContainer(parentsContainerDirectory);

            SetParentChildRelationship(parentContainer, readPackage);
            // The package's own script is parsed first, because ReadPackageName reads its package
            // type.
            ParseDeploymentScript(readPackage);
            ReadPackageName(readPackage);
            ReadPackageContent(readPackage);
            ReadReleaseNotes(readPackage);
            return readPackage;
        }

        public Task<Package> ReadAsync(string location)
        {
            return Task.Run(() => this.Read(location));
        }

        private void SetParentChildRelationship(PackageContainer container, Package readPackage)
        {
            readPackage.Container = container;
            container.Packages.Add(readPackage);
        }
        
        private void ParseDeploymentScript(Package readPackage)
        {
            // The script path is the package directory joined with the file name of the toolkit's
            // deployment script template, so the parsed file is the package's own file of that
            // name.
            readPackage.DeploymentScript = new PSADTDeploymentScript(Path.Combine(readPackage.Directory.FullName, readPackage.Toolkit.DeploymentScriptTemplateFile.Name));
        }

        internal static void ReadPackageName(Package readPackage)
        {
            // Check whether packageName has a suffix like '-Win7x86'
            Regex packageSuffix = new Regex(@"-[a-zA-Z\d]+$");
            // Example: the folder Firefox-Win7x86 gives PackageName Firefox and NameSuffix
            // -Win7x86. My-App-x64 splits off only the last part, giving My-App and -x64, and
            // Firefox alone has no suffix.
            if (packageSuffix.IsMatch(readPackage.Directory.Name))
            {
                readPackage.PackageName = packageSuffix.Replace(readPackage.Directory.Name, "");
                readPackage.NameSuffix = packageSuffix.Match(readPackage.Directory.Name).Value;
            }
            else
            {
                readPackage.PackageName = readPackage.Directory.Name;
                readPackage.NameSuffix = "";
            }
            readPackage.PackageType = readPackage.DeploymentScript.PackageType.Value;
        }

        private void ReadPackageContent(Package readPackage)
        {
            string filesPath = Path.Combine(readPackage.Directory.FullName, "Files");
            DirectoryInfo filesDir = new DirectoryInfo(filesPath);
            if (filesDir.Exists)
            {
                // Only files that sit directly in Files are added here. Its subfolders go to
                // Directories below, and their contents are not listed.
                var files = filesDir.GetFiles("*", SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    readPackage.Files.Add(file);
                }
            }

            string supportFilesPath = Path.Combine(readPackage.Directory.FullName, "SupportFiles");
            // SupportFiles is read only when the toolkit reports having it, and the folder must
            // then exist, since GetFiles on a missing directory throws DirectoryNotFoundException.
            if (readPackage.Toolkit.HasSupportFilesDirectory)
            {
                DirectoryInfo supportFilesDir = new DirectoryInfo(supportFilesPath);
                var supportFiles = supportFilesDir.GetFiles("*", SearchOption.TopDirectoryOnly);
                foreach (var supportFile in supportFiles)
                {
                    readPackage.SupportFiles.Add(supportFile);
                }
            }

            if (filesDir.Exists)
            {
                var directories = filesDir.GetDirectories("*", SearchOption.TopDirectoryOnly);
                foreach (var dir in directories)
                {
                    readPackage.Directories.Add(dir);
                }
            }
        }

        private void ReadReleaseNotes(Package readPackage)
        {
            string releaseNotesPath = Path.Combine(readPackage.Directory.FullName, "ReleaseNotes.txt");
            // Without a ReleaseNotes.txt, both release-notes properties keep their earlier values.
            if (!File.Exists(releaseNotesPath)) return;
            // Singleline lets (.*) run across lines, so the marker line and everything after it
            // count as generated text. Example: "Fixed bug", a newline, the marker and a line
            // "Built by tool" give ReleaseNotes "Fixed bug". GeneratedReleaseNotes then gets the
            // newline, the marker and the rest, because the leading whitespace belongs to the
            // match.
            Regex generatedReleaseNotesRegex = new Regex(@"\s*#----------------------------Automatic generated-----------------------------#(.*)", RegexOptions.Singleline);
            string readReleaseNotes = File.ReadAllText(releaseNotesPath);
            if (generatedReleaseNotesRegex.IsMatch(readReleaseNotes))
            {
                readPackage.ReleaseNotes = generatedReleaseNotesRegex.Replace(readReleaseNotes, "");
                readPackage.GeneratedReleaseNotes = generatedReleaseNotesRegex.Match(readReleaseNotes).Value;
            }
            else
            {
                readPackage.ReleaseNotes = readReleaseNotes;
                readPackage.GeneratedReleaseNotes = "";
            }
        }
    }
}
