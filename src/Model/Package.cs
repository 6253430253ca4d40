/*
 * Models a single deployment package: its directory, the file lists shown in the UI, its
 * deployment script and toolkit, release notes and the container that holds it. Each property
 * declared here except Identity raises a change notification so bound views refresh, and the
 * displayed PackageName is the stored Name followed by an optional suffix. Validate checks a
 * proposed name against directories already present in the container. The constructors differ in
 * whether a package starts from a toolkit template, with a GUID but no path, or from an existing
 * directory, with both.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;

namespace PSADTPackageWizard.Model
{
    //Class Package
    public class Package : PSADTObject
    {
        #region Fields

        /// <summary>
        /// Holds a GUID and a directory path, which the repositories use as the two cache keys.
        /// </summary>
        private FilesystemEntityID _id;
        private DirectoryInfo _directory;
        private ObservableCollection<FileInfo> _files;
        private ObservableCollection<FileInfo> _supportFiles;
        private ObservableCollection<MSIFileInfo> _msiFiles;
        private ObservableCollection<DirectoryInfo> _directories;
        private PSADTDeploymentScript _deploymentScript;
        private PSADToolkit _toolkit;
        private PackageContainer _container;
        private string _releaseNotes;
        private string _generatedReleaseNotes;
        /// <summary>
        /// Text appended to Name for display and, for clones, in the directory name; null until
        /// set.
        /// </summary>
        private string _nameSuffix;
        private string _packageType;

        #endregion //Fields

        #region Properties

        #region WPF mutable

        /// <summary>
        /// Reads Name plus NameSuffix and writes Name; a value written back with the suffix keeps
        /// Name without it.
        /// </summary>
        public string PackageName
        {
            get
            {
                return Name + _nameSuffix;
            }
            set
            {
                // Example: with suffix "-X", "App-X" stores "App" and "App" stays "App"; with no
                // suffix, or a null value, the value is stored as given.
                Name = !string.IsNullOrEmpty(_nameSuffix) && value != null && value.EndsWith(_nameSuffix) ? value.Substring(0, value.Length - _nameSuffix.Length) : value;
                NotifyPropertyChanged("PackageName");
            }
        }

        public string PackageType
        {
            get
            {
                return _packageType;
            }
            set
            {
                _packageType = value;
                NotifyPropertyChanged("PackageType");
            }
        }

        public string NameSuffix
        {
            get
            {
                return _nameSuffix;
            }
            set
            {
                _nameSuffix = value;
                NotifyPropertyChanged("NameSuffix");
                // PackageName is derived from the suffix, so its bindings are refreshed as well.
                NotifyPropertyChanged("PackageName");
            }
        }

        public DirectoryInfo Directory
        {
            get
            {
                return _directory;
            }
            set
            {
                _directory = value;
                NotifyPropertyChanged("Directory");
            }
        }

        public ObservableCollection<FileInfo> Files
        {
            get
            {
                return _files;
            }
            set
            {
                _files = value;
                NotifyPropertyChanged("Files");
            }
        }

        public ObservableCollection<FileInfo> SupportFiles
        {
            get
            {
                return _supportFiles;
            }
            set
            {
                _supportFiles = value;
                NotifyPropertyChanged("SupportFiles");
            }
        }

        public ObservableCollection<MSIFileInfo> MSIFiles
        {
            get
            {
                return _msiFiles;
            }
            set
            {
                _msiFiles = value;
                NotifyPropertyChanged("MSIFiles");
            }
        }

        public PSADTDeploymentScript DeploymentScript
        {
            get
            {
                return _deploymentScript;
            }
            set
            {
                _deploymentScript = value;
                NotifyPropertyChanged("DeploymentScript");
            }
        }

        public PSADToolkit Toolkit
        {
            get
            {
                return _toolkit;
            }
            set
            {
                _toolkit = value;
                NotifyPropertyChanged("Toolkit");
            }
        }

        public PackageContainer Container
        {
            get
            {
                return _container;
            }
            set
            {
                _container = value;
                NotifyPropertyChanged("Container");
            }
        }

        public string ReleaseNotes
        {
            get
            {
                return _releaseNotes;
            }
            set
            {
                _releaseNotes = value;
                NotifyPropertyChanged("ReleaseNotes");
            }
        }

        public string GeneratedReleaseNotes
        {
            get
            {
                return _generatedReleaseNotes;
            }
            set
            {
                _generatedReleaseNotes = value;
                NotifyPropertyChanged("GeneratedReleaseNotes");
            }
        }

        public ObservableCollection<DirectoryInfo> Directories
        {
            get
            {
                return _directories;
            }
            set
            {
                _directories = value;
                NotifyPropertyChanged("Directories");
            }
        }
        #endregion WPF mutable

        public FilesystemEntityID Identity
        {
            get
            {
                return _id;
            }
            set
            {
                // Unlike the other properties, replacing the identity raises no change
                // notification.
                _id = value;
            }
        }
        #endregion //Properties

        #region Methods

        public override void Validate(string propertyName)
        {
            // Clears any earlier error for this property before re-checking, so a corrected name
            // loses its message.
            if (ValidationErrors.ContainsKey(propertyName))
                ValidationErrors.Remove(propertyName);

            // Only Name is checked, and propertyName must be non-null. Both checks build the
            // target path from PackageName, suffix included: Name "App" with suffix "-X" in
            // container Root tests Root\App-X.
            if (propertyName.Equals("Name"))
            {
                System.Text.RegularExpressions.Regex regex = new Regex(@"(?<result>^[a-zA-Z\d ]*$)");

                // A package without a Directory is new, so any existing directory with that name
                // is a clash. Container must be set whenever PackageName is non-empty.
                if (
                    !string.IsNullOrEmpty(PackageName)
                    &&
                     Directory == null
                    && System.IO.Directory.Exists(Path.Combine(Container.Directory.FullName, PackageName))
                    )
                {
                    NotifyPropertyError(propertyName, string.Format("A Package with this name exists already in the current Container: {0} !", Container.Name));
                }
                // A package that already has a directory clashes only when the name points to a
                // different path, compared case-insensitively, and that directory exists; keeping
                // its own name raises no error.
                if (
                    !string.IsNullOrEmpty(PackageName)
                    && Directory != null
                    && !string.Equals(Directory.FullName, Path.Combine(Container.Directory.FullName, PackageName), StringComparison.OrdinalIgnoreCase)
                    && System.IO.Directory.Exists(Path.Combine(Container.Directory.FullName, PackageName))
                    )
                {
                    NotifyPropertyError(propertyName, string.Format("A Package with this name exists already in the current Container: {0} !", Container.Name));
                }
            }

        }
        #endregion //Methods

        #region Constructors

        public Package(string name, string description)
        {
            // Only Name and Description are set; the collections, toolkit, script and Identity
            // remain null.
            Name = name;
            Description = description;
        }

        public Package(PSADToolkit toolkit)
        {
            // Set while the suffix is still null, so Name becomes empty.
            PackageName = "";
            PackageType = "Application";
            Description = "";
            Files = new ObservableCollection<FileInfo>();
            SupportFiles = new ObservableCollection<FileInfo>();
            MSIFiles = new ObservableCollection<MSIFileInfo>();
            Directories = new ObservableCollection<DirectoryInfo>();
            DeploymentScript = new PSADTDeploymentScript(
                toolkit.DeploymentScriptTemplateFile.FullName);
            Toolkit = toolkit;
            ReleaseNotes = "";
            GeneratedReleaseNotes = "";

            // The GUID has no path yet; the repository fills Identity.Path when it creates the
            // package.
            Identity = new FilesystemEntityID(Guid.NewGuid());
        }

        public Package(string packageDirectoryPath)
        {
            PackageType = "Application";
            Directory = new DirectoryInfo(packageDirectoryPath);
            // The toolkit is built from the package directory itself, and the deployment script
            // from that toolkit's template file.
            Toolkit = new PSADToolkit(packageDirectoryPath);
            Files = new ObservableCollection<FileInfo>();
            SupportFiles = new ObservableCollection<FileInfo>();
            MSIFiles = new ObservableCollection<MSIFileInfo>();
            Directories = new ObservableCollection<DirectoryInfo>();
            DeploymentScript = new PSADTDeploymentScript(Toolkit.DeploymentScriptTemplateFile.FullName);
            ReleaseNotes = "";
            GeneratedReleaseNotes = "";
            // Both cache keys are known here: a new GUID and the directory's full path.
            Identity = new FilesystemEntityID(Guid.NewGuid(), Directory.FullName);
        }

        /// <summary>
        /// Same as the path overload but keeps the given DirectoryInfo instance.
        /// </summary>
        public Package(DirectoryInfo packageDirectory)
        {
            PackageType = "Application";
            Directory = packageDirectory;
            Toolkit = new PSADToolkit(packageDirectory.FullName);
            Files = new ObservableCollection<FileInfo>();
            SupportFiles = new ObservableCollection<FileInfo>();
            MSIFiles = new ObservableCollection<MSIFileInfo>();
            Directories = new ObservableCollection<DirectoryInfo>();
            DeploymentScript = new PSADTDeploymentScript(Toolkit.DeploymentScriptTemplateFile.FullName);
            ReleaseNotes = "";
            GeneratedReleaseNotes = "";
            Identity = new FilesystemEntityID(Guid.NewGuid(), Directory.FullName);
        }
        #endregion //Constructors

        #region ToString

        /// <summary>
        /// Adds release notes only when they contain more than whitespace.
        /// </summary>
        public override string ToString()
        {
            string result = "Name: " + PackageName;

            if (!string.IsNullOrWhiteSpace(ReleaseNotes))
            {
                result += "\nRelease notes:\n" + ReleaseNotes;
            }
            return result;
        }
        #endregion ToString
    }//Class Package
}
