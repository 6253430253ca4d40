/*
 * Loads a Package from a location string, blocking or via Task.
 */
using System.Threading.Tasks;

namespace PSADTPackageWizard.Model
{
    public interface IPackageReader
    {
        Package Read(string location);
        Task<Package> ReadAsync(string location);
    }
}
