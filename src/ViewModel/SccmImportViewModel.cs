using PSADTPackageWizard.Model;
using System.Collections.ObjectModel;

namespace PSADTPackageWizard.ViewModel
{
    /// <summary>
    /// Collects the packages that the package library sends to SCCM import.
    /// </summary>
    public class SccmImportViewModel : BaseChildViewModel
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

        public SccmImportViewModel(BaseParentViewModel parentViewModel) : base(parentViewModel)
        {
            parentViewModel.AddChildViewModel(this);
            Packages = new ObservableCollection<SccmImportPackage>();

            Communicator.Register(new ViewModelMessage(ViewModelMessages.ImportPackageInSccm), (packageObj) =>
            {
                Package package = packageObj as Package;
                if (package != null) Packages.Add(new SccmImportPackage(package));
            });
        }
    }
}
