/*
 * Package repository keyed by FilesystemEntityID, with a settable Location string, full listing
 * and cloning.
 */
using System;
using System.Collections.Generic;

namespace PSADTPackageWizard.Model
{
    public interface IPackageRepository : IRepository<Package, FilesystemEntityID>
    {
        String Location { get; set; }
        IEnumerable<Package> GetAll();
        Package Clone(Package package);
    }
}
