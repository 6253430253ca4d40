/*
 * Repository of PackageContainer keyed by FilesystemEntityID, with a settable Location and a
 * GetAll enumeration.
 */
using System.Collections.Generic;

namespace PSADTPackageWizard.Model
{
    public interface IPackageContainerRepository : IRepository<PackageContainer, FilesystemEntityID>
    {
        string Location { get; set; }
        IEnumerable<PackageContainer> GetAll();
        
    }
}
