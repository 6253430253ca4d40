using PSADTPackageWizard.Model;
using System.Collections.ObjectModel;

namespace PSADTPackageWizard.ViewModel
{
    /// <summary>
    /// Collects the packages that the package library sends to SCCM deploy.
    /// </summary>
    public class SccmDeployViewModel : BaseChildViewModel
    {
        ObservableCollection<SccmImportPackage> _packages;

        public ObservableCollection<SccmImportPackage> Packages
        {
            get { return _packages; }
            set
            {
                _packages = value;
                NotifyPropertyChanged("Packages");
            }
        }

        public SccmDeployViewModel(BaseParentViewModel parentViewModel) : base(parentViewModel)
        {
            parentViewModel.AddChildViewModel(this);
            Packages = new ObservableCollection<SccmImportPackage>();

            Communicator.Register(new ViewModelMessage(ViewModelMessages.DeployPackageInSccm), (packageObj) =>
            {
                Package package = packageObj as Package;
                if (package != null) Packages.Add(new SccmImportPackage(package));
            });
        }
    }
}
