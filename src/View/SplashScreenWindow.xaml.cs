/*
 * A splash window that implements ISplashScreen so that code on other threads can post status text
 * and then close it. AddMessage runs its update on the window's own dispatcher, and LoadComplete
 * shuts that dispatcher down, which ends the window's message loop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

namespace PSADTPackageWizard.View {
    /// <summary>
    /// Interaction logic for SplashScreenWindow.xaml
    /// </summary>
    public partial class SplashScreenWindow : Window, ISplashScreen {
        public SplashScreenWindow() {
            InitializeComponent();
        }

        #region ISplashScreen Members

        public void AddMessage(string message) {
            this.Dispatcher.Invoke(new Action(() => { this.labelText.Content = message; }));
        }

        public void LoadComplete() {
            this.Dispatcher.InvokeShutdown();
        }

        #endregion

        private void Image_MouseDown(object sender, MouseButtonEventArgs e) {
            Process.Start("http://www.wizard-vendor.example");
        }
    }
}
