/*
 * A view model that keeps a reference to the view model owning it; the parameterless constructor
 * leaves ParentViewModel null.
 */
namespace PSADTPackageWizard.ViewModel
{
    public class BaseChildViewModel : BaseViewModel
    {
        public BaseChildViewModel() { }

        public BaseChildViewModel(BaseViewModel parentViewModel)
        {
            ParentViewModel = parentViewModel;
        }

        public BaseViewModel ParentViewModel { get; set; }
    }
}
