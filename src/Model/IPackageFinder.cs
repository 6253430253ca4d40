/*
 * Same FindAll shape as the container finder, but for packages under a location.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PSADTPackageWizard.Model
{
    public interface IPackageFinder
    {
        IEnumerable<string> FindAll(string location);

        Task<IEnumerable<string>> FindAllAsync(string location);
    }
}
