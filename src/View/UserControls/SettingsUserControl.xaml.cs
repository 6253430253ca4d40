using System.Windows.Controls;

namespace PSADTPackageWizard.View.UserControls
{
    /// <summary>
    /// Interaction logic for SettingsUserControl.xaml
    /// </summary>
    public partial class SettingsUserControl : UserControl
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SettingsUserControl()
        {
            // InitializeComponent loads the XAML and must run before any named element is used.
            InitializeComponent();
        }
    }
}
