/*
 * Caches packages read from the filesystem, keyed by GUID and by directory path, and routes saves,
 * clones and deletions through the injected reader and writer. GetAll scans Location through the
 * finder and reads each hit into a Package on first use; later calls return the cache. Create and
 * Update write a package and then re-key it by the path of its Directory. Reload copies freshly
 * read data onto an existing instance, so references to it keep working. Location must be set
 * before the first scan.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PSADTPackageWizard.Model
{
    public class FilesystemPackageRepository : IPackageRepository, IRepository<Package, FilesystemEntityID>
    {
        private IPackageFinder _packageFinder;
        private IPackageReader _packageReader;
        private IPackageWriter _packageWriter;
        private string _location;

        public string Location
        {
            get
            {
                return _location;
            }

            set
            {
                _location = value;
            }
        }

        private MultiKeyDictionary<Guid, string, Package> _allPackages
        {
            get;
            set;
        }

        public FilesystemPackageRepository(IPackageFinder packageFinder, IPackageReader packageReader, IPackageWriter packageWriter)
        {
            _packageFinder = packageFinder;
            _packageReader = packageReader;
            _packageWriter = packageWriter;
            _allPackages = new MultiKeyDictionary<Guid, string, Package>();

        }

        public IEnumerable<Package> GetAll()
        {
            // If the scan finds no packages the cache stays empty, so every later GetAll scans the
            // disk again.
            var packagesAreLoaded = (_allPackages.Count > 0);
            if (packagesAreLoaded)
                return _allPackages.Values;

            return ReadAllFromFilesystem();
        }

        private IEnumerable<Package> ReadAllFromFilesystem()
        {
            _allPackages.Clear();
            var packageDirectories = _packageFinder.FindAll(Location);

            foreach (var packageDirectory in packageDirectories)
            {
                var package = _packageReader.Read(packageDirectory);
                _allPackages.Add(package.Identity.ID, package.Identity.Path, package);
            }

            return _allPackages.Values;
        }

        public Package GetById(FilesystemEntityID fsID)
        {
            Package found;

            // GUID lookup comes first and the path is the fallback; a miss on both throws a plain
            // Exception.
            if (!_allPackages.TryGetValue(fsID.ID, out found) && !_allPackages.TryGetValue(fsID.Path, out found))
                throw new Exception("No package found with the specified id!");

            return found;
        }

        public void Save(Package package)
        {
            // A package whose GUID is not cached is written into its container; a cached one is
            // rewritten through Update.
            var isNewPackage = !_allPackages.ContainsKey(package.Identity.ID);
            var packageChanged = true;

            var notChanged = !isNewPackage && !packageChanged;
            if (notChanged) return;

            if (isNewPackage)
                Create(package);
            else
                Update(package);

        }

        private void Create(Package package)
        {
            // Writes into the container's directory, so Container must be set; the identity path
            // that follows is read from package.Directory, which must not be null by then.
            _packageWriter.Write(package, package.Container.Directory.FullName);
            package.Identity.Path = package.Directory.FullName;
            _allPackages.Add(package.Identity.ID, package.Identity.Path, package);
        }

        private void Update(Package package)
        {
            // The entry is dropped before writing because the path key may change; it is re-added
            // with the path of Directory afterwards.
            _allPackages.Remove(package.Identity.ID);
            _packageWriter.Write(package);
            package.Identity.Path = package.Directory.FullName;
            _allPackages.Add(package.Identity.ID, package.Identity.Path, package);
        }

        public void Delete(Package package)
        {
            var toDeleteExists = (package.Directory != null && package.Directory.Exists);
            if (toDeleteExists)
                package.Directory.Delete(true);
            _allPackages.Remove(package.Identity.ID);
        }

        /// <summary>
        /// The suffix uses a 24-hour "HH" format, for example "-ClonedAt20240102150405". The file
        /// collections are shared with the source package rather than copied.
        /// </summary>
        public Package Clone(Package packageToClone)
        {
            // This constructor gives the clone its own GUID, so Create below treats it as a new
            // package.
            var packageClone = new Package(packageToClone.Toolkit);

            var cloneSuffix = "-ClonedAt" + DateTime.Now.ToString("yyyyMMddHHmmss");
            // Example: a source in Root\App becomes Root\App-ClonedAt plus the timestamp;
            // NameSuffix holds the same text, so the clone's PackageName reads as the source's
            // PackageName plus that suffix.
            string possibleNewDirectoryPath = packageToClone.Directory.FullName + cloneSuffix;
            packageClone.Directory = new DirectoryInfo(possibleNewDirectoryPath);
            packageClone.Files = packageToClone.Files;
            packageClone.SupportFiles = packageToClone.SupportFiles;
            packageClone.Directories = packageToClone.Directories;
            packageClone.PackageName = packageToClone.PackageName;
            packageClone.NameSuffix = cloneSuffix;
            packageClone.PackageType = packageToClone.PackageType;
            packageClone.ReleaseNotes = packageToClone.ReleaseNotes;
            packageClone.GeneratedReleaseNotes = packageToClone.GeneratedReleaseNotes;
            // Container is set before Create, which writes into the container's directory.
            packageClone.Container = packageToClone.Container;

            Create(packageClone);

            return packageClone;
        }

        public void Reload(Package package)
        {
            try
            {
                // GetById serves only as an existence check: a package that is not cached is left
                // untouched and the method returns.
                GetById(package.Identity);
            }
            catch (Exception)
            {
                return;
            }

            // The package is read again from its own directory, and the fields of that fresh copy
            // are copied onto the existing instance instead of replacing it in the cache.
            var reloaded = _packageReader.Read(package.Directory.FullName);
            package.Identity = new FilesystemEntityID(package.Identity.ID, package.Identity.Path);
            package.Identity.Path = package.Directory.FullName;
            package.Directory = new DirectoryInfo(package.Directory.FullName);
            package.Files = reloaded.Files;
            package.SupportFiles = reloaded.SupportFiles;
            package.Directories = reloaded.Directories;
            package.PackageName = reloaded.Name;
            package.PackageType = reloaded.PackageType;
            package.NameSuffix = reloaded.NameSuffix;
            package.ReleaseNotes = reloaded.ReleaseNotes;
            package.GeneratedReleaseNotes = reloaded.GeneratedReleaseNotes;
            package.DeploymentScript = reloaded.DeploymentScript;
            package.Toolkit = reloaded.Toolkit;

            // Re-keys the entry, since the identity path may now differ from the cached one.
            _allPackages.Remove(package.Identity.ID);
            _allPackages.Add(package.Identity.ID, package.Identity.Path, package);
        }

        public void Reload()
        {
            _allPackages.Clear();
            // GetAll sees the emptied cache and rescans Location.
            GetAll();
        }
    }
}
