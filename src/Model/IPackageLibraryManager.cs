using System.Linq;


namespace PSADTPackageWizard.Model
{
    /// <summary>
    /// File-system operations on the package library: saving, creating, moving, cloning, deleting
    /// and reloading packages and their containers.
    /// </summary>
    public interface IPackageLibraryManager
    {
        /// <summary>
        /// Save the <see cref="Package"/> and create a backup version in revisions
        /// </summary>
        /// <param name="package">The <see cref="Package"/> to save</param>
        void Save(Package package);

        /// <summary>
        /// Create a new <see cref="PackageContainer"/> in the specified <see cref="PackageContainer"/>
        /// </summary>
        /// <param name="packageContainer">The <see cref="PackageContainer"/> where to create the <see cref="PackageContainer"/></param>
        void Create(PackageContainer packageContainer);
        /// <summary>
        /// Rename a <see cref="PackageContainer"/>
        /// </summary>
        /// <param name="packageContainer">The <see cref="PackageContainer"/> to rename</param>
        /// <param name="newName">The new name </param>
        void Rename(PackageContainer packageContainer, string newName);
        /// <summary>
        /// Clone a <see cref="Package"/> and returns the clone.
        /// </summary>
        /// <param name="package">The <see cref="Package"/> to clone</param>
        /// <returns>The clone of the <see cref="Package"/></returns>
        Package Clone(Package package);

        /// <summary>
        /// Moves the <see cref="Package"/> to another <see cref="PackageContainer">container</see>
        /// </summary>
        /// <param name="package">The <see cref="Package"/> to move</param>
        /// <param name="toOtherContainer">Destination <see cref="PackageContainer">container</see></param>
        void Move(Package package, PackageContainer toOtherContainer);

        /// <summary>
        /// Moves the <see cref="PackageContainer"/> to another <see cref="PackageContainer">container</see>
        /// </summary>
        /// <param name="container">The <see cref="PackageContainer"/> to move</param>
        /// <param name="toOtherContainer">Destination <see cref="PackageContainer">container</see></param>
        void Move(PackageContainer container, PackageContainer toOtherContainer);

        /// <summary>
        /// Delete a <see cref="Package"/>
        /// </summary>
        /// <param name="package">The <see cref="Package"/> to delete</param>
        void Delete(Package package);

        /// <summary>
        /// Delete a <see cref="PackageContainer"/> and all <see cref="Package">Packages</see> in it
        /// </summary>
        /// <param name="packageContainer"></param>
        void Delete(PackageContainer packageContainer);

        /// <summary>
        /// Reload the <see cref="PackageContainer"/> and all <see cref="Package">Packages</see> from the default directory.
        /// </summary>
        void Reload();

        /// <summary>
        /// Reload the <see cref="PackageContainer"/> and all <see cref="Package">Packages</see> from the the given location.
        /// </summary>
        void Reload(string location);
    }
}
