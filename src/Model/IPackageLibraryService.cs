/*
 * Contract for reading a package library as a tree rooted at one container, with flattened
 * listings of its packages and containers.
 */
using System;
using System.Collections.Generic;

namespace PSADTPackageWizard.Model
{
    public interface IPackageLibraryService
    {
        PackageContainer GetPackageLibraryTree();
        IEnumerable<Package> GetAllPackages();
        IEnumerable<PackageContainer> GetAllContainer();
        IEnumerable<Package> FindAllPackages(PackageContainer packageContainer);
        /// <summary>
        /// Overloads narrow results either to a given container or by a predicate.
        /// </summary>
        IEnumerable<Package> FindAllPackages(Func<Package,bool> condition);
        IEnumerable<PackageContainer> FindAllContainer(PackageContainer packageContainer);
        IEnumerable<PackageContainer> FindAllContainer(Func<PackageContainer, bool> condition);
    }
}
