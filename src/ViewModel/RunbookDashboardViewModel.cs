/*
 * Holds the runbook containers and runbooks shown on the runbook dashboard. It starts with empty
 * collections so bindings have something to read. When the AllRunbookContainerLoaded and
 * AllRunbooksLoaded messages arrive, it swaps in the whole collection that was sent.
 */
using PSADTPackageWizard.Model;
using System.Collections.ObjectModel;

namespace PSADTPackageWizard.ViewModel
{
    public class RunbookDashboardViewModel : BaseChildViewModel
    {
        ObservableCollection<RunbookContainer> _allRunbookContainer;
        ObservableCollection<Runbook> _allRunbooks;

        public ObservableCollection<RunbookContainer> AllRunbookContainer
        {
            get { return _allRunbookContainer; }
            set
            {
                _allRunbookContainer = value;
                NotifyPropertyChanged("AllRunbookContainer");
            }
        }

        public ObservableCollection<Runbook> AllRunbooks
        {
            get { return _allRunbooks; }
            set
            {
                _allRunbooks = value;
                NotifyPropertyChanged("AllRunbooks");
            }
        }

        public RunbookDashboardViewModel(BaseParentViewModel parentViewModel) : base(parentViewModel)
        {
            // The view model registers itself with the parent that created it.
            parentViewModel.AddChildViewModel(this);

            AllRunbookContainer = new ObservableCollection<RunbookContainer>();
            AllRunbooks = new ObservableCollection<Runbook>();

            // messages
            Communicator.Register(new ViewModelMessage(ViewModelMessages.AllRunbookContainerLoaded), (allRunbookContainerObj) =>
            {
                // The collection is replaced, not merged, and the setter notifies bindings; a
                // payload of another type becomes null through the "as" cast.
                AllRunbookContainer = allRunbookContainerObj as ObservableCollection<RunbookContainer>;
            });
            Communicator.Register(new ViewModelMessage(ViewModelMessages.AllRunbooksLoaded), (allRunbooksObj) =>
            {
                AllRunbooks = allRunbooksObj as ObservableCollection<Runbook>;
            });
        }
    }
}
