/*
 * Shows the license text bundled in the application in a dialog. The caller's ShowDialog returns
 * true when Start is clicked and false when Exit is clicked, because each button handler sets
 * DialogResult. The logo image and the hyperlink each open a web page in the default browser.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Resources;
using System.Diagnostics;

namespace PSADTPackageWizard.View {
    /// <summary>
    /// Interaction logic for LicenseWindow.xaml
    /// </summary>
    public partial class LicenseWindow {
        public LicenseWindow() {
            InitializeComponent();
            // Must come after InitializeComponent, since licenseTextBox only exists once the XAML
            // has been loaded.
            LoadLicenseText();
        }

        private void LoadLicenseText() {
            var resourceUri = new Uri("pack://application:,,,/Resources/License.txt", UriKind.Absolute);
            var resourceStream = Application.GetResourceStream(resourceUri);
            // Decodes the whole resource as UTF-8 and puts it into the text box in one read.
            StreamReader reader = new StreamReader(resourceStream.Stream, Encoding.UTF8);
            licenseTextBox.Text = reader.ReadToEnd();
        }

        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Process.Start("http://www.wizard-vendor.example");
        }

        /// <summary>
        /// ShowDialog returns true; the XAML enables Start only while the agree check box is checked.
        /// </summary>
        private void Start_Click(object sender, System.Windows.RoutedEventArgs e) {
            DialogResult = true;
        }

        /// <summary>
        /// Setting DialogResult closes the window, so ShowDialog returns false to the caller.
        /// </summary>
        private void Exit_Click(object sender, System.Windows.RoutedEventArgs e) {
            DialogResult = false;
        }

        private void Hyperlink_Click(object sender, System.Windows.RoutedEventArgs e) {
            Process.Start("http://ec.europa.eu/trade/import-and-export-rules/export-from-eu/dual-use-controls.");
        }
    }
}
