/*
 * Contract for finding package containers under a location and returning them as strings,
 * synchronously or as a task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PSADTPackageWizard.Model
{
    public interface IPackageContainerFinder
    {
        IEnumerable<string> FindAll(string location);

        Task<IEnumerable<string>> FindAllAsync(string location);
    }
}
