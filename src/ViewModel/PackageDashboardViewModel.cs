/*
 * Holds the package containers and packages shown on the package dashboard. It starts with empty
 * collections so bindings have something to read. When the AllPackageContainerLoaded and
 * AllPackagesLoaded messages arrive, it swaps in the whole collection that was sent.
 */
using PSADTPackageWizard.Model;
using System.Collections.ObjectModel;

namespace PSADTPackageWizard.ViewModel
{
    public class PackageDashboardViewModel : BaseChildViewModel
    {
        ObservableCollection<PackageContainer> _allPackageContainer;
        ObservableCollection<Package> _allPackages;

        public ObservableCollection<PackageContainer> AllPackageContainer
        {
            get { return _allPackageContainer; }
            set
            {
                _allPackageContainer = value;
                NotifyPropertyChanged("AllPackageContainer");
            }
        }

        public ObservableCollection<Package> AllPackages
        {
            get { return _allPackages; }
            set
            {
                _allPackages = value;
                NotifyPropertyChanged("AllPackages");
            }
        }

        public PackageDashboardViewModel(BaseParentViewModel parentViewModel) : base(parentViewModel)
        {
            // The view model registers itself with the parent that created it.
            parentViewModel.AddChildViewModel(this);

            AllPackageContainer = new ObservableCollection<PackageContainer>();
            AllPackages = new ObservableCollection<Package>();

            // messages
            Communicator.Register(new ViewModelMessage(ViewModelMessages.AllPackageContainerLoaded), (allPackageContainerObj) =>
            {
                // The collection is replaced, not merged, and the setter notifies bindings; a
                // payload of another type becomes null through the "as" cast.
                AllPackageContainer = allPackageContainerObj as ObservableCollection<PackageContainer>;
            });
            Communicator.Register(new ViewModelMessage(ViewModelMessages.AllPackagesLoaded), (allPackagesObj) =>
            {
                AllPackages = allPackagesObj as ObservableCollection<Package>;
            });
        }
    }
}
