/*
 * Code-behind for the SCCM deployment view. It keeps a password box and a plain text box holding
 * the same password in step, and it scrolls the data grid to a newly selected row.
 */
using System.Windows;
using System.Windows.Controls;
using PSADTPackageWizard.Model;
using PSADTPackageWizard.ViewModel;

namespace PSADTPackageWizard.View.UserControls {
    /// <summary>
    /// Interaction logic for SccmDeployUserControl.xaml
    /// </summary>
    public partial class SccmDeployUserControl : UserControl {
        public SccmDeployUserControl() {
            InitializeComponent();
        }

        private void pwPasswordBox_PasswordChanged(object sender, RoutedEventArgs e) {
            // Each handler writes only when the two values differ. The write it makes raises the
            // other box's change event, which then finds equal values and stops instead of
            // looping.
            if (pwPasswordBox.Password != pwTextBox.Text) pwTextBox.Text = pwPasswordBox.Password;
        }

        private void pwTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            if (pwPasswordBox.Password != pwTextBox.Text) pwPasswordBox.Password = pwTextBox.Text;
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var dataGrid = sender as DataGrid;

            // We only need to scroll selected items into view
            if (e.RemovedItems.Count > 0)
                return;

            // Scroll the first selected item into view
            if (e.AddedItems.Count > 0) {
                var selection = e.AddedItems[0];
                dataGrid.ScrollIntoView(selection);
            }
        }
    }
}
