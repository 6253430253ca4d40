/*
 * Code-behind for the package wizard view. Its data grids toggle a row's selection when the left
 * button is pressed on it, in place of the grid's usual click selection. After each selection
 * change, a handler copies the grid's selected items into a new collection and assigns it to the
 * matching property of the PackageWizardViewModel held in DataContext. Two grid rows are resized
 * when the function builder expander opens or closes. Those expander handlers are attached in the
 * expander's Initialized handler, and the control takes keyboard focus whenever it becomes
 * visible.
 */
using PSADTPackageWizard.Model;
using PSADTPackageWizard.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PSADTPackageWizard.View.UserControls
{
    /// <summary>
    /// Interaction logic for PackageWizardUserControl.xaml
    /// </summary>
    public partial class PackageWizardUserControl: UserControl
    {
        public PackageWizardUserControl()
        {
            InitializeComponent();
        }
        private void DataGrid_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a left press toggles a row; presses with other buttons fall through to the
            // grid's normal handling.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // The original source is the innermost element hit, such as a text block inside a
                // cell, so the walk up the visual tree finds the row that owns it; a press outside
                // any row, such as on a header or the scroll bar, is left to the grid.
                var row = GetVisualParentByType((System.Windows.FrameworkElement)e.OriginalSource, typeof(DataGridRow)) as DataGridRow;
                if (row == null) return;
                // Toggling instead of selecting lets a user add or remove single rows with plain
                // clicks. Marking the event handled keeps the grid from applying its own click
                // selection on top of the toggle.
                row.IsSelected = !row.IsSelected;
                e.Handled = true;
            }
        }
        private void DataGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Acts only when the original source is itself a row and the left button is held, and
            // then flips that row's selection just as the press handler does.
            if (e.OriginalSource is DataGridRow && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                var row = e.OriginalSource as DataGridRow;
                row.IsSelected = !row.IsSelected;
                e.Handled = true;
            }
        }
        /// <summary>
        /// Walks up from startObject through VisualTreeHelper.GetParent and returns the first
        /// element that is an instance of type, including derived types and startObject itself. It
        /// returns null if startObject is null or the root is passed without a match. For example,
        /// a TextBlock inside a cell yields its DataGridRow.
        /// </summary>
        public static DependencyObject GetVisualParentByType(DependencyObject startObject, Type type)
        {
            var parent = startObject;
            while (parent != null)
            {
                if (type.IsInstanceOfType(parent))
                    break;
                else
                    parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assumes DataContext is a PackageWizardViewModel and the sender is a DataGrid. On
            // each change it replaces the view model's collection with a new one holding the
            // grid's whole current selection, in SelectedItems order. An empty selection gives an
            // empty collection, not null.
            DataGrid datagrid = sender as DataGrid;
            var viewModel = this.DataContext as PackageWizardViewModel;
            ObservableCollection<PSADTVariable> selectedParameters = new ObservableCollection<PSADTVariable>();
            foreach (var item in datagrid.SelectedItems)
            {
                selectedParameters.Add(item as PSADTVariable);
            }
            viewModel.SelectedToolkitFunctionParameters = selectedParameters;
        }

        /// <summary>
        /// Same pattern as the parameter grid, with FileInfo items assigned to SelectedFiles.
        /// </summary>
        private void DataGrid_Files_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid datagrid = sender as DataGrid;
            var viewModel = this.DataContext as PackageWizardViewModel;
            ObservableCollection<FileInfo> selectedFiles = new ObservableCollection<FileInfo>();
            foreach (var item in datagrid.SelectedItems)
            {
                selectedFiles.Add(item as FileInfo);
            }
            viewModel.SelectedFiles = selectedFiles;
        }
        /// <summary>
        /// Same pattern, with FileInfo items assigned to SelectedSupportFiles.
        /// </summary>
        private void DataGrid_SupportFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid datagrid = sender as DataGrid;
            PackageWizardViewModel viewModel = this.DataContext as PackageWizardViewModel;
            ObservableCollection<System.IO.FileInfo> selectedSupportFiles = new ObservableCollection<System.IO.FileInfo>();
            foreach (var item in datagrid.SelectedItems)
            {
                selectedSupportFiles.Add(item as System.IO.FileInfo);
            }
            viewModel.SelectedSupportFiles = selectedSupportFiles;
        }

        /// <summary>
        /// Same pattern, with DirectoryInfo items assigned to SelectedDirectories.
        /// </summary>
        private void DataGrid_Directories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid datagrid = sender as DataGrid;
            var viewModel = this.DataContext as PackageWizardViewModel;
            ObservableCollection<DirectoryInfo> selectedDirectories = new ObservableCollection<DirectoryInfo>();
            foreach (var item in datagrid.SelectedItems)
            {
                selectedDirectories.Add(item as DirectoryInfo);
            }
            viewModel.SelectedDirectories = selectedDirectories;
        }


        private void ApplicationVariables_TextChanged(object sender, TextChangedEventArgs e)
        {
            PackageWizardViewModel viewModel = this.DataContext as PackageWizardViewModel;
            // The command runs only while a package is loaded; with no current package, text edits
            // do nothing here.
            if(viewModel.CurrentPackage != null)
                viewModel.UnselectAppVarMSICommand.Execute(null);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                // Reacts only to the change from hidden to shown, so focus is taken each time the
                // control appears and not when it hides.
                if ((bool)e.NewValue)
                {
                    if (this.Visibility == Visibility.Visible)
                    {
                        Keyboard.Focus(this);
                    }
                }
            };
        }

        private void functionBuilderExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // Lifts the 29-pixel cap left by the collapsed state and sets a 170-pixel floor. The
            // builder and script rows then split the remaining height equally, 1* each.
            functionBuilderRowDefinition.MaxHeight = Double.PositiveInfinity;
            functionBuilderRowDefinition.MinHeight = 170;
            functionBuilderRowDefinition.Height = new System.Windows.GridLength(1, GridUnitType.Star);
            scriptCodeRowDefinition.Height = new System.Windows.GridLength(1, GridUnitType.Star);
        }

        private void functionBuilderExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            // Pins the builder row to exactly 29 pixels by setting max and height alike, and the
            // script row's 1* takes all other height.
            functionBuilderRowDefinition.MaxHeight = 29;
            functionBuilderRowDefinition.MinHeight = 0;
            functionBuilderRowDefinition.Height = new System.Windows.GridLength(29, GridUnitType.Pixel);
            scriptCodeRowDefinition.Height = new System.Windows.GridLength(1, GridUnitType.Star);
        }

        private void functionBuilderExpander_Initialized(object sender, System.EventArgs e)
        {
            // Both handlers set absolute values, so running either one more than once leaves the
            // same layout.
            functionBuilderExpander.Expanded += functionBuilderExpander_Expanded;
            functionBuilderExpander.Collapsed += functionBuilderExpander_Collapsed;
        }

        private void ApplicationVariables_TextChanged(object sender, RoutedEventArgs e)
        {
        }

        private void appVendorComboBox_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
        }
    }
}
