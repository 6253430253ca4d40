/*
 * Applies library edits both to storage and to the in-memory tree: each operation calls the
 * package or container repository and updates the ParentContainer, PackageContainers, Container
 * and Packages links so the tree stays in step. Renaming or moving a container also rewrites the
 * directory of every container and package below it and reloads each one from its repository.
 * Descendants are found through the library service by path prefix, so they must be collected
 * while the container still has its old directory. Reload re-reads both repositories, optionally
 * after pointing them at a new location.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PSADTPackageWizard.Model
{
    public class FilesystemPackageLibraryManager : IPackageLibraryManager
    {
        private IPackageLibraryService _packageLibraryService;
        private IPackageContainerRepository _packageContainerRepository;
        private IPackageRepository _packageRepository;


        public FilesystemPackageLibraryManager(IPackageLibraryService packageLibraryService,
                                     IPackageRepository packageRepository,
                                     IPackageContainerRepository packageContainerRepository)
        {
            _packageLibraryService = packageLibraryService;
            _packageRepository = packageRepository;
            _packageContainerRepository = packageContainerRepository;
        }

        public void Save(Package package)
        {
            _packageRepository.Save(package);
        }

        public void Create(PackageContainer packageContainer)
        {
            _packageContainerRepository.Save(packageContainer);
            // The caller must already have set ParentContainer, since only the parent's list is
            // updated here.
            packageContainer.ParentContainer.PackageContainers.Add(packageContainer);
        }

        public void Rename(PackageContainer packageContainer, string newName)
        {
            string rootDir = packageContainer.Directory.FullName;
            string newDir = Path.Combine(packageContainer.Directory.Parent.FullName, newName);
            bool newDirExists = Directory.Exists(newDir);
            bool dirHasNewName = (packageContainer.Directory.FullName != newDir);
            bool isRootContainer = (packageContainer.ParentContainer == null);

            // Renaming to the current name, or renaming the root container, which has no parent,
            // does nothing.
            if (!dirHasNewName || isRootContainer) return;

            if (newDirExists)
                throw new Exception("There exists already a container with the new name.");

            // Descendants are gathered before the directory changes, because the service matches
            // them by the container's current path.
            IEnumerable<PackageContainer> affectedContainer = _packageLibraryService.FindAllContainer(packageContainer);
            IEnumerable<Package> affectedPackages = _packageLibraryService.FindAllPackages(packageContainer);

            packageContainer.Directory = new DirectoryInfo(newDir);
            _packageContainerRepository.Save(packageContainer);

            foreach (var container in affectedContainer)
            {
                // Example: renaming C:\Lib\Old to New gives newDir C:\Lib\New, so a child at
                // C:\Lib\Old\App becomes C:\Lib\New\App before it is reloaded.
                string newContainerDir = container.Directory.FullName.Replace(rootDir, newDir);
                container.Directory = new DirectoryInfo(newContainerDir);
                _packageContainerRepository.Reload(container);
            }

            foreach (var package in affectedPackages)
            {
                string newPackageDir = package.Directory.FullName.Replace(rootDir, newDir);
                package.Directory = new DirectoryInfo(newPackageDir);
                _packageRepository.Reload(package);
            }
        }

        public Package Clone(Package package)
        {
            Package clone = _packageRepository.Clone(package);
            return clone;
        }

        public void Move(PackageContainer container, PackageContainer toOtherContainer)
        {
            string rootDir = container.Directory.FullName;
            // The container keeps its name and lands directly inside the target container's
            // directory.
            string newDir = Path.Combine(toOtherContainer.Directory.FullName, container.Name);
            IEnumerable<PackageContainer> affectedContainer = _packageLibraryService.FindAllContainer(container);
            IEnumerable<Package> affectedPackages = _packageLibraryService.FindAllPackages(container);

            // The container is detached from its old parent and linked to the new one before its
            // new directory is saved.
            container.ParentContainer.PackageContainers.Remove(container);
            toOtherContainer.PackageContainers.Add(container);
            container.ParentContainer = toOtherContainer;
            container.Directory = new DirectoryInfo(newDir);
            _packageContainerRepository.Save(container);

            foreach (var packageContainer in affectedContainer)
            {
                string newContainerDir = packageContainer.Directory.FullName.Replace(rootDir, newDir);
                packageContainer.Directory = new DirectoryInfo(newContainerDir);
                this._packageContainerRepository.Reload(packageContainer);
            }

            foreach (var package in affectedPackages)
            {
                string newPackageDir = package.Directory.FullName.Replace(rootDir, newDir);
                package.Directory = new DirectoryInfo(newPackageDir);
                this._packageRepository.Reload(package);
            }
        }

        public void Move(Package package, PackageContainer toOtherContainer)
        {
            package.Container.Packages.Remove(package);
            toOtherContainer.Packages.Add(package);
            package.Container = toOtherContainer;
            package.Directory = new DirectoryInfo(Path.Combine(toOtherContainer.Directory.FullName, package.PackageName));
            _packageRepository.Save(package);
        }

        public void Delete(PackageContainer deletingPackageContainer)
        {
            // Deletion starts with every package anywhere below the container, then every
            // descendant container, then the container itself. Each item is removed from storage
            // and unlinked from its parent.
            IEnumerable<Package> packages = _packageLibraryService.FindAllPackages(deletingPackageContainer);
            foreach (var package in packages)
            {
                _packageRepository.Delete(package);
                package.Container.Packages.Remove(package);
                package.Container = null;
            }

            IEnumerable<PackageContainer> childPackageContainer = _packageLibraryService.FindAllContainer(deletingPackageContainer);
            foreach (var child in childPackageContainer)
            {
                _packageContainerRepository.Delete(child);
                child.ParentContainer.PackageContainers.Remove(child);
                child.ParentContainer = null;
            }

            _packageContainerRepository.Delete(deletingPackageContainer);
            deletingPackageContainer.ParentContainer.PackageContainers.Remove(deletingPackageContainer);
            deletingPackageContainer.ParentContainer = null;
        }

        public void Delete(Package package)
        {
            _packageRepository.Delete(package);
            package.Container.Packages.Remove(package);
            package.Container = null;
        }

        public void Reload()
        {
            // Packages are reloaded before containers.
            _packageRepository.Reload();
            _packageContainerRepository.Reload();
        }

        public void Reload(string location)
        {
            // Both repositories are pointed at the same location before the reload.
            _packageRepository.Location = location;
            _packageContainerRepository.Location = location;
            this.Reload();
        }
    }
}
