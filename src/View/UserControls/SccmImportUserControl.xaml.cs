/*
 * Code-behind for the SCCM import view. It mirrors the password box into a visible text box and
 * brings a newly selected grid row into view.
 */
using System.Windows;
using System.Windows.Controls;
using PSADTPackageWizard.Model;
using PSADTPackageWizard.ViewModel;

namespace PSADTPackageWizard.View.UserControls {
    /// <summary>
    /// Interaction logic for SccmImportUserControl.xaml
    /// </summary>
    public partial class SccmImportUserControl : UserControl {
        public SccmImportUserControl() {
            InitializeComponent();
        }

        private void pwPasswordBox_PasswordChanged(object sender, RoutedEventArgs e) {
            // Comparing first keeps the two change handlers from setting each other forever,
            // because the echoed update finds equal values and writes nothing.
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
