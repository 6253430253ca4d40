/*
 * Code-behind for the package tree that passes the tree's selection to the PackageManagerViewModel
 * taken from DataContext. A right click first selects the item under the pointer, so the selection
 * and anything bound to it are current before a context menu appears. The control takes keyboard
 * focus whenever it becomes visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace PSADTPackageWizard.View.UserControls {
    /// <summary>
    /// Interaction logic for PackageManagerUserControl.xaml
    /// </summary>
    public partial class PackageManagerUserControl : UserControl {

        public PackageManagerUserControl() {
            InitializeComponent();
        }

        private void PackagesTreeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            // OriginalSource is the innermost element hit, often something inside the item, so the
            // search walks up the visual tree to the enclosing TreeViewItem. Clicks outside any
            // item are left unhandled.
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null) {
                treeViewItem.IsSelected = true;
                e.Handled = true;
            }
        }

        static TreeViewItem VisualUpwardSearch(DependencyObject source) {
            while (source != null && !(source is TreeViewItem))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        private void PackagesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            TreeView treeView = sender as TreeView;
            var viewModel = this.DataContext as PSADTPackageWizard.ViewModel.PackageManagerViewModel;

            // A Package goes to SelectedPackage. Any other selection is cast to PackageContainer,
            // and that cast gives null for other types or an empty selection.
            if (treeView.SelectedItem is PSADTPackageWizard.Model.Package) {
                viewModel.SelectedPackage = treeView.SelectedItem as PSADTPackageWizard.Model.Package;
            }
            else {
                viewModel.SelectedPackageContainer = treeView.SelectedItem as PSADTPackageWizard.Model.PackageContainer;
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if ((bool)e.NewValue) {
                if (this.Visibility == System.Windows.Visibility.Visible)
                    Keyboard.Focus(this);
            }
        }

        private void PackageLibraryExpander_Collapsed(object sender, RoutedEventArgs e) {
            // Resets the column to Auto so that it shrinks to the collapsed expander instead of
            // keeping its earlier width.
            packageLibraryColumn.Width = GridLength.Auto;
        }
    }
}
