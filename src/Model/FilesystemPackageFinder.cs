/*
 * Treats each directory under the location that contains a Deploy-Application.ps1 file as a
 * package, at any depth and including the location itself, and returns their full paths, one per
 * directory. A missing location throws DirectoryNotFoundException, and the async form runs the
 * scan on the thread pool.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PSADTPackageWizard.Model
{
    public class FilesystemPackageFinder : IPackageFinder
    {
        private const string PSADT_DEPLOY_APPLICATION_PS1 = "Deploy-Application.ps1";

        public IEnumerable<string> FindAll(string location)
        {
            DirectoryInfo packagesLibrary = new DirectoryInfo(location);
            if (!packagesLibrary.Exists) throw new DirectoryNotFoundException("The location doesn't exists ! Location:" + location);

            FileInfo[] allAppDeployScripts = packagesLibrary.GetFiles(PSADT_DEPLOY_APPLICATION_PS1, SearchOption.AllDirectories);
            IEnumerable<string> packageDirectories = allAppDeployScripts.Select(script => script.Directory.FullName).ToList();
            return packageDirectories;
        }

        public Task<IEnumerable<string>> FindAllAsync(string location)
        {
            return Task.Run(() => this.FindAll(location));
        }
    }
}
