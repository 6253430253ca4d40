using System.Windows.Controls;

namespace PSADTPackageWizard.View.UserControls
{
    /// <summary>
    /// Interaction logic for RunbookExecutionUserControl.xaml
    /// </summary>
    public partial class RunbookExecutionUserControl : UserControl
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public RunbookExecutionUserControl()
        {
            // InitializeComponent loads the XAML and must run before any named element is used.
            InitializeComponent();
        }
    }
}
