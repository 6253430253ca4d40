/*
 * Named notifications that view models send one another about library and toolkit loading, package
 * and runbook editing and execution, and SCCM import, deployment and settings.
 */
namespace PSADTPackageWizard
{
    /// <summary>
    /// To Notify other ViewModels
    /// </summary>
    public enum ViewModelMessages
    {
        PackageLibraryLoaded,
        AllPackageContainerLoaded,
        AllPackagesLoaded,
        ToolkitLoaded,
        ToolkitChanged,
        PackageLibraryPathLoaded,
        PackageLibraryPathChanged,
        EditRunbook,
        AddRunbook,
        ExecuteRunbook,
        EditingRunbookCanceled,
        EditingRunbookSaved,
        ExecutingRunbookCanceled,
        ShowRunbookEditor,
        ShowRunbookExecution,
        AllRunbookContainerLoaded,
        AllRunbooksLoaded,
        AddPackage,
        EditPackage,
        EditingPackageCanceled,
        EditingPackageSaved,
        ImportPackageInSccm,
        ImportPackageInSccmCanceled,
        DeployPackageInSccm,
        DeployPackageInSccmCanceled,
        /// <summary>
        /// No values are assigned, so each member's number is its position from zero; inserting a
        /// member shifts all those after it.
        /// </summary>
        SccmSettingsLoaded
    }
}
