/*
 * Code-behind for the runbook dashboard: a mouse press on an expander or an items control runs
 * ShowRunbookExecutionCommand, with the sender's DataContext as the parameter. Both handlers reach
 * the runbooks view model through the dashboard view model's ParentViewModel, cast to
 * MainWindowViewModel, and its ChildViewModels entry keyed "RunbooksViewModel".
 */
using PSADTPackageWizard.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace PSADTPackageWizard.View.UserControls
{
    /// <summary>
    /// Interaction logic for RunbookDashboardUserControl.xaml
    /// </summary>
    public partial class RunbookDashboardUserControl : UserControl
    {
        public RunbookDashboardUserControl()
        {
            InitializeComponent();
        }

        private void Expander_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var viewModel = this.DataContext as RunbookDashboardViewModel;
            var mainViewModel = viewModel.ParentViewModel as MainWindowViewModel;
            var runbookViewModel = mainViewModel.ChildViewModels["RunbooksViewModel"] as RunbooksViewModel;
            runbookViewModel.ShowRunbookExecutionCommand.Execute((sender as Expander).DataContext);
        }

        /// <summary>
        /// As a preview handler it runs on the tunnelling pass, before elements inside the items
        /// control see the press.
        /// </summary>
        private void ItemsControl_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var viewModel = this.DataContext as RunbookDashboardViewModel;
            var mainViewModel = viewModel.ParentViewModel as MainWindowViewModel;
            var runbookViewModel = mainViewModel.ChildViewModels["RunbooksViewModel"] as RunbooksViewModel;
            runbookViewModel.ShowRunbookExecutionCommand.Execute((sender as ItemsControl).DataContext);
        }
    }
}
