/*
 * Answers queries over the package library and rebuilds it as a tree. GetPackageLibraryTree loads
 * every container and package from the repositories, takes the first container as the root, and
 * links each other container and each package to the container whose directory is its parent
 * directory. Subtree queries match by path prefix, so they depend only on directories and not on
 * the in-memory links. The tree build needs both repositories' GetAll results to be List
 * instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PSADTPackageWizard.Model
{
    public class FilesystemPackageLibraryService : IPackageLibraryService
    {
        private IPackageContainerRepository _packageContainerRepository;
        private IPackageRepository _packageRepository;

        public FilesystemPackageLibraryService(IPackageRepository packageRepository, IPackageContainerRepository packageContainerRepository)
        {
            _packageRepository = packageRepository;
            _packageContainerRepository = packageContainerRepository;
        }

        public PackageContainer GetPackageLibraryTree()
        {
            List<PackageContainer> allContainer = this.GetAllContainer() as List<PackageContainer>;
            List<Package> allPackages = this.GetAllPackages() as List<Package>;

            // Remove root package container from collection 
            PackageContainer root = allContainer.First();
            // The root is taken out so it is not given a parent, which makes the root whichever
            // container GetAll returns first.
            allContainer.Remove(root);

            // Packages are attached before containers. Each child is first unlinked from any
            // earlier parent, so building the tree again does not list a child twice.
            AssociatePackagesWithTheirParents(allPackages);
            AssociateContainersWithTheirParents(allContainer);

            return root;
        }

        private void AssociateContainersWithTheirParents(List<PackageContainer> allContainer)
        {
            foreach (PackageContainer child in allContainer)
            {
                PackageContainer parent = this.GetParentOf(child);
                UnsetParentChildRelationship(child);
                SetUpParentChildRelationship(child, parent);
            }
        }

        private void AssociatePackagesWithTheirParents(List<Package> allPackages)
        {
            foreach (Package child in allPackages)
            {
                PackageContainer parent = this.GetParentOf(child);
                UnsetParentChildRelationship(child);
                SetUpParentChildRelationship(child, parent);
            }
        }

        private PackageContainer GetParentOf(Package package)
        {
            // The ID holds only the parent directory's path, so under FilesystemEntityID equality
            // only a container with that path can match.
            FilesystemEntityID parentID = new FilesystemEntityID(package.Directory.Parent.FullName);
            PackageContainer parent = _packageContainerRepository.GetById(parentID);
            return parent;
        }

        private PackageContainer GetParentOf(PackageContainer packageContainer)
        {
            FilesystemEntityID parentID = new FilesystemEntityID(packageContainer.Directory.Parent.FullName);
            PackageContainer parent = _packageContainerRepository.GetById(parentID);
            return parent;
        }

        private void UnsetParentChildRelationship(Package package)
        {
            if (package.Container == null) return;
            package.Container.Packages.Remove(package);
            package.Container = null;
        }

        private void UnsetParentChildRelationship(PackageContainer packageContainer)
        {
            if (packageContainer.ParentContainer == null) return;
            packageContainer.ParentContainer.PackageContainers.Remove(packageContainer);
            packageContainer.ParentContainer = null;
        }

        private void SetUpParentChildRelationship(Package package, PackageContainer packageContainer)
        {
            package.Container = packageContainer;
            packageContainer.Packages.Add(package);
        }

        private void SetUpParentChildRelationship(PackageContainer childContainer, PackageContainer parentContainer)
        {
            childContainer.ParentContainer = parentContainer;
            parentContainer.PackageContainers.Add(childContainer);
        }

        public IEnumerable<PackageContainer> GetAllContainer()
        {
            return _packageContainerRepository.GetAll();
        }

        public IEnumerable<Package> GetAllPackages()
        {
            return _packageRepository.GetAll();
        }

        public IEnumerable<PackageContainer> FindAllContainer(Func<PackageContainer, bool> condition)
        {
            // ToList takes a snapshot, so the returned list keeps its items even if the repository
            // changes later.
            IEnumerable<PackageContainer> packageContainer = GetAllContainer().Where(p => condition(p)).ToList();
            return packageContainer;
        }

        public IEnumerable<PackageContainer> FindAllContainer(PackageContainer packageContainer)
        {
            // The trailing separator keeps sibling folders out. For C:\Lib\App the prefix is
            // C:\Lib\App\, which matches C:\Lib\App\Sub but not C:\Lib\App2, and the container
            // itself is excluded.
            string containerPrefix = packageContainer.Directory.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return GetAllContainer().Where(container => container.Directory.FullName.StartsWith(containerPrefix) && !(container == packageContainer)).ToList();
        }

        public IEnumerable<Package> FindAllPackages(Func<Package, bool> condition)
        {
            IEnumerable<Package> packages = GetAllPackages().Where(p => condition(p)).ToList();
            return packages;
        }

        public IEnumerable<Package> FindAllPackages(PackageContainer packageContainer)
        {
            string containerPrefix = packageContainer.Directory.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The same prefix rule applies, matching packages at any depth below the container.
            return GetAllPackages().Where(package => package.Directory.FullName.StartsWith(containerPrefix)).ToList();
        }
    }
}
