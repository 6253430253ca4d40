/*
 * Code-behind for the main window. The view model is created and bound once the window has loaded,
 * and two click handlers open fixed web addresses through the system's default handler.
 */
using MahApps.Metro.Controls;
using PSADTPackageWizard.Properties;
using PSADTPackageWizard.ViewModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PSADTPackageWizard
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 


    public partial class MainWindow : MetroWindow
    {
        MainWindowViewModel _vm;

        public MainWindow()
        {
            InitializeComponent();
        }
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _vm = new MainWindowViewModel();
            DataContext = _vm;

            // Switching Topmost on and then off brings the window to the front without leaving it
            // pinned above other windows.
            this.Topmost = true;
            this.Topmost = false;
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://www.CalneLio.de");
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://ec.europa.eu/trade/import-and-export-rules/export-from-eu/dual-use-controls.");
        }
    }
}
