/*
 * Writes a Package, blocking or via Task, with or without an explicit location string.
 */
using System;
using System.Threading.Tasks;

namespace PSADTPackageWizard.Model
{
    public interface IPackageWriter
    {
        void Write(Package package);
        void Write(Package package, String location);

        Task WriteAsync(Package package);
        Task WriteAsync(Package package, String location);   
    }
}
