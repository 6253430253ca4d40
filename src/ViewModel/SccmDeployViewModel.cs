using PSADTPackageWizard.Model;

namespace PSADTPackageWizard.ViewModel
{
    /// <summary>
    /// Deploys the packages that the package library sends: like the import, and validated as a
    /// deployment, then run through the deploy script.
    /// </summary>
    public class SccmDeployViewModel : SccmImportViewModel
    {
        /// <summary>
        /// SccmApplicationDeployer maps the labels with "On Demand" and "Application Catalog" to
        /// the script's methods; the catalog serves users only.
        /// </summary>
        public string[] DeviceDeploymentMethods { get; } = { "Required", "Available - On Demand" };
        public string[] UserDeploymentMethods { get; } = { "Required", "Available - On Demand", "Available - Application Catalog (approval required)" };

        public SccmDeployViewModel(BaseParentViewModel parentViewModel)
            : base(parentViewModel, ViewModelMessages.DeployPackageInSccm, ViewModelMessages.DeployPackageInSccmCanceled, "deploy")
        {
        }

        protected override PowershellExecutionResult Run(SccmApplicationImportData data, string account, string password)
        {
            return new SccmApplicationDeployer(ScriptPath("SccmDeployApplication.ps1")).DeployApplication(data, account, password);
        }
    }
}
