/*
 * Code-behind for a runbook tree view. It forwards the tree's selection to the RunbooksViewModel
 * in the DataContext as either a runbook or a container. It selects the node under a right-click
 * and marks that press handled. It shrinks the library column to fit when its expander collapses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PSADTPackageWizard.Model;
using PSADTPackageWizard.ViewModel;

namespace PSADTPackageWizard.View.UserControls
{
    /// <summary>
    /// Interaction logic for RunbooksUserControl.xaml
    /// </summary>
    public partial class RunbooksUserControl : UserControl
    {
        public RunbooksUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        ///  Process user selection of a Runbook.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RunbooksTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView source = sender as TreeView;
            RunbooksViewModel runbooksViewModel = this.DataContext as RunbooksViewModel;
            // A selection that is neither a Runbook nor a RunbookContainer, including null, leaves
            // both properties null, because the as cast yields null.
            if (source.SelectedItem is Runbook)
            {
                runbooksViewModel.SelectedRunbookContainer = null;
                runbooksViewModel.SelectedRunbook = source.SelectedItem as Runbook;
            }
            else
            {
                runbooksViewModel.SelectedRunbook = null;
                runbooksViewModel.SelectedRunbookContainer = source.SelectedItem as RunbookContainer;
            }
        }

        /// <summary>
        /// Right-clicking makes the node under the pointer the selected item before the press is
        /// marked handled.
        /// </summary>
        private void TreeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Walks up from the element that was hit, such as a text block inside the item template,
        /// until it reaches a TreeViewItem. It returns null when the press lands outside every
        /// item, so a right-click on empty tree space selects nothing.
        /// </summary>
        static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }
        private void runbookLibraryExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            // Auto lets the column shrink to the collapsed expander instead of keeping its earlier
            // width.
            runbookLibraryColumn.Width = GridLength.Auto;
        }
    }
}
