/*
 * Code-behind for the package dashboard view; it only loads its XAML and leaves all behaviour to
 * the markup and its bindings.
 */
using System.Windows.Controls;

namespace PSADTPackageWizard.View.UserControls {
    /// <summary>
    /// Interaction logic for PackageDashboardUserControl.xaml
    /// </summary>
    public partial class PackageDashboardUserControl : UserControl {
        public PackageDashboardUserControl() {
            InitializeComponent();
        }
    }
}
