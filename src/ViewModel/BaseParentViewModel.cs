/*
 * Keeps child view models in a dictionary keyed by their runtime type name. A parent holds at most
 * one child of each concrete type, and adding another of that type replaces the earlier one.
 */
using System.Collections.Generic;

namespace PSADTPackageWizard.ViewModel
{
    public class BaseParentViewModel : BaseViewModel
    {
        public BaseParentViewModel()
        {
            ChildViewModels = new Dictionary<string, BaseChildViewModel>();
        }

        public Dictionary<string, BaseChildViewModel> ChildViewModels { get; set; }

        public void AddChildViewModel(BaseChildViewModel childViewModel)
        {
            string viewModelType = childViewModel.GetType().Name;

            if (!ChildViewModels.ContainsKey(viewModelType))
                ChildViewModels.Add(childViewModel.GetType().Name, childViewModel);
            else
                RefreshChildViewModel(childViewModel);

            // Raised for both an add and a replace, so bindings to ChildViewModels re-read the
            // dictionary either way.
            NotifyPropertyChanged("ChildViewModels");
        }

        private void RefreshChildViewModel(BaseChildViewModel childViewModel)
        {
            ChildViewModels[childViewModel.GetType().Name] = childViewModel;
        }
    }
}
