/*
 * Keeps an in-memory cache of package containers, keyed both by GUID and by directory path, and
 * mirrors changes to it onto the filesystem. GetAll fills the cache once from the root Location
 * plus the directories the finder returns, and then serves the cache; Reload clears it to force a
 * rescan. Save compares each container's Directory with the path stored in its Identity to decide
 * whether to create a directory, move one or do nothing. Every write or delete then re-keys or
 * drops the cache entry. Location must be set before the first GetAll.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PSADTPackageWizard.Model
{
    public class FilesystemPackageContainerRepository : IPackageContainerRepository, IRepository<PackageContainer, FilesystemEntityID>
    {
        private IPackageContainerFinder _packageContainerFinder;
        private const string ALL_FILESYSTEM_OBJECTS = "*";

        public String Location
        {
            get;
            set;
        }

        private MultiKeyDictionary<Guid, string, PackageContainer> _allContainer
        {
            get;
            set;
        }

        public FilesystemPackageContainerRepository(
            IPackageContainerFinder packageContainerFinder)
        {
            _packageContainerFinder = packageContainerFinder;
            _allContainer = new MultiKeyDictionary<Guid, string, PackageContainer>();
        }

        public IEnumerable<PackageContainer> GetAll()
        {
            // An empty cache triggers a disk read; since the root container is added on every
            // read, the cache stays non-empty afterwards until Reload clears it.
            var containerAreLoaded = (_allContainer.Count > 0);
            if (containerAreLoaded)
                return _allContainer.Values;
            return ReadAllFromFilesystem();
        }

        private IEnumerable<PackageContainer> ReadAllFromFilesystem()
        {
            var containerDirectories = _packageContainerFinder.FindAll(Location);
            // The root Location itself becomes a container, ahead of the directories found beneath
            // it.
            var container = new PackageContainer(Location);
            _allContainer.Add(container.Identity.ID, container.Identity.Path, container);

            foreach (var containerDirectory in containerDirectories)
            {
                var packageContainer = new PackageContainer(containerDirectory);
                _allContainer.Add(packageContainer.Identity.ID, packageContainer.Identity.Path, packageContainer);
            }

            return _allContainer.Values;
        }

        public PackageContainer GetById(FilesystemEntityID fsID)
        {
            PackageContainer found;

            // Looks up by GUID first and falls back to the path, so an identity with an unknown
            // GUID still resolves if its path is cached; a miss on both keys throws.
            if (!_allContainer.TryGetValue(fsID.ID, out found) && !_allContainer.TryGetValue(fsID.Path, out found))
                throw new Exception("No package container found with the specified id!");

            return found;
        }

        public void Save(PackageContainer packageContainer)
        {
            // Example: Identity.Path is Root\Old and Directory now points to Root\New; the parents
            // match but the names differ, so the cached container is moved. A container not cached
            // under its ID is created whatever its paths.
            var isNewContainer = !_allContainer.ContainsKey(packageContainer.Identity.ID);
            var parentChanged = (packageContainer.Directory.Parent.FullName != System.IO.Path.GetDirectoryName(packageContainer.Identity.Path));
            var nameChanged = (packageContainer.Directory.Name != System.IO.Path.GetFileName(packageContainer.Identity.Path));
            var containerChanged = parentChanged || nameChanged;
            var notChanged = !isNewContainer && !containerChanged;
            if (notChanged) return;

            if (isNewContainer)
                Create(packageContainer);
            else
                Update(packageContainer);
        }

        private void Create(PackageContainer packageContainer)
        {
            packageContainer.Directory.Create();
            packageContainer.Identity.Path = packageContainer.Directory.FullName;
            _allContainer.Add(packageContainer.Identity.ID, packageContainer.Identity.Path, packageContainer);
        }

        private void Update(PackageContainer packageContainer)
        {
            _allContainer.Remove(packageContainer.Identity.ID);
            // Identity.Path still holds the old location here and is the move source; the target
            // joins the Directory's parent with the container's Name.
            var newPath = System.IO.Path.Combine(packageContainer.Directory.Parent.FullName, packageContainer.Name);
            System.IO.Directory.Move(packageContainer.Identity.Path, newPath);
            // After the move the stored path comes from Directory, and the container is re-added
            // under its new path key.
            packageContainer.Identity.Path = packageContainer.Directory.FullName;
            _allContainer.Add(packageContainer.Identity.ID, packageContainer.Identity.Path, packageContainer);
        }

        public void Delete(PackageContainer packageContainer)
        {
            // A missing directory is skipped, but the cache entry is removed either way.
            var toDeleteExists = (packageContainer.Directory != null && packageContainer.Directory.Exists);
            if (toDeleteExists)
                packageContainer.Directory.Delete(true);
            _allContainer.Remove(packageContainer.Identity.ID);
        }

        public void Reload(PackageContainer packageContainer)
        {
            // Gives the container a new identity object with the same GUID, then points its path
            // at the current Directory before re-keying the cache.
            packageContainer.Identity = new FilesystemEntityID(packageContainer.Identity.ID, packageContainer.Identity.Path);
            packageContainer.Identity.Path = packageContainer.Directory.FullName;
            _allContainer.Remove(packageContainer.Identity.ID);
            _allContainer.Add(packageContainer.Identity.ID, packageContainer.Identity.Path, packageContainer);
        }

        public void Reload()
        {
            _allContainer.Clear();
            GetAll();
        }
    }

}
