/*
 * Builds the main window's view model: the constructor runs a license check, picks the starting
 * tab, then creates the child view models and a filesystem-backed package library that several of
 * them share. If the license is declined, the application is shut down and none of the children or
 * commands are created. Otherwise the four popup commands are wired last and only flip the two
 * popup flags. Version and CurrentYear are computed each time they are read.
 */
using PSADTPackageWizard.Model;
using PSADTPackageWizard.View;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace PSADTPackageWizard.ViewModel
{
    public class MainWindowViewModel : BaseParentViewModel
    {
        bool _isAboutPopupOpen;
        bool _isHowToPopupOpen;
        int _currentTabIndex;

        /// <summary>
        /// The setter raises change notification on every assignment, even when the value is
        /// unchanged; only the about-popup commands set it here.
        /// </summary>
        public bool IsAboutPopupOpen
        {
            get { return _isAboutPopupOpen; }
            set
            {
                _isAboutPopupOpen = value;
                NotifyPropertyChanged("IsAboutPopupOpen");
            }
        }

        public bool IsHowToPopupOpen
        {
            get { return _isHowToPopupOpen; }
            set
            {
                _isHowToPopupOpen = value;
                NotifyPropertyChanged("IsHowToPopupOpen");
            }
        }

        /// <summary>
        /// Starts at 0, and the constructor moves it to 2 when a required path setting is empty.
        /// </summary>
        public int CurrentTabIndex
        {
            get { return _currentTabIndex; }
            set
            {
                _currentTabIndex = value;
                NotifyPropertyChanged("CurrentTabIndex");
            }
        }
        
        /// <summary>
        /// Read on every get, so the value is never cached.
        /// </summary>
        public int CurrentYear { get { return DateTime.Now.Year; } }
        public string Version
        {
            get
            {
                string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                while (version.EndsWith(".0"))
                {
                    version = version.Substring(0, version.Length - 2);
                }
                return version;
            }
        }

        public ICommand ShowAboutPopupCommand { get; set; }
        public ICommand CloseAboutPopupCommand { get; set; }
        public ICommand ShowHowToPopupCommand { get; set; }
        public ICommand CloseHowToPopupCommand { get; set; }

        public MainWindowViewModel()
        {
            CurrentTabIndex = 0;
            var settingsViewModel = new SettingsViewModel(this);

            // When this returns false, Shutdown has already been requested, so the body is skipped
            // and the commands stay null.
            if (CheckLicense(settingsViewModel))
            {
                // If either the package library path or the toolkit path is missing, the window
                // opens on tab 2 instead of tab 0.
                if (string.IsNullOrEmpty(settingsViewModel.PackageLibraryPath) || string.IsNullOrEmpty(settingsViewModel.ToolkitPath))
                {
                    CurrentTabIndex = 2;
                }

                // initialize view models
                var runbooksViewModel = new RunbooksViewModel(this);
                var runbookDashboardViewModel = new RunbookDashboardViewModel(this);
                var runbookEditorViewModel = new RunbookEditorViewModel(this);
                var runbookExecutionViewModel = new RunbookExecutionViewModel(this);

                // initialize package library
                IPackageFinder packageFinder = new FilesystemPackageFinder();
                IPackageReader packageReader = new FilesystemPackageReader();
                IPackageWriter packageWriter = new FilesystemPackageWriter();
                // The repository is built from a separate finder, reader and writer, and is later
                // shared by the library service, the library manager and the wizard.
                IPackageRepository packageRepository = new FilesystemPackageRepository(packageFinder, packageReader, packageWriter);
                packageRepository.Location = settingsViewModel.PackageLibraryPath;

                // initialize package container library
                IPackageContainerFinder packageContainerFinder = new FilesystemPackageContainerFinder();
                IPackageContainerRepository packageContainerRepository = new FilesystemPackageContainerRepository(packageContainerFinder);
                // Both repositories point at the same PackageLibraryPath, so packages and
                // containers are read from one location.
                packageContainerRepository.Location = settingsViewModel.PackageLibraryPath;

                // initialize package library service
                IPackageLibraryService packageLibraryService = new FilesystemPackageLibraryService(packageRepository, packageContainerRepository);

                // initialize package library manager
                IPackageLibraryManager packageLibraryManager = new FilesystemPackageLibraryManager(packageLibraryService, packageRepository, packageContainerRepository);

                // initialise package manager
                var packageManagerViewModel = new PackageManagerViewModel(this, packageLibraryService, packageLibraryManager);
                var packageWizardViewModel = new PackageWizardViewModel(this, packageLibraryManager, packageRepository);
                var packageDashboardViewModel = new PackageDashboardViewModel(this);

                var sccmImportViewModel = new SccmImportViewModel(this);
                var sccmDeployViewModel = new SccmDeployViewModel(this);

                // the commands should be initialized after all the subordinate BaseChildViewModel objects are initialized (creating hook-ups between subordinate model-views)
                ShowAboutPopupCommand = new DelegateCommand((param) => OnShowAboutPopupCommand());
                CloseAboutPopupCommand = new DelegateCommand((param) => OnCloseAboutPopupCommand());
                ShowHowToPopupCommand = new DelegateCommand((param) => OnShowHowToPopupCommand());
                CloseHowToPopupCommand = new DelegateCommand((param) => OnCloseHowToPopupCommand());
            }
        }

        /// <summary>
        /// Returns true at once if the agreement was already accepted; otherwise the user must
        /// accept the license dialog before startup continues.
        /// </summary>
        private bool CheckLicense(SettingsViewModel settingsViewModel)
        {
            if (!settingsViewModel.IsLicenseAgreementAccepted)
            {
                // wait briefly, then close the splash screen
                App.splashScreen.AddMessage("Checking license");
                // This blocks the calling thread for 500 ms, so the "Checking license" message
                // stays visible before the splash is completed.
                Thread.Sleep(500);
                App.splashScreen.LoadComplete();

                // show the license agreement
                bool show = new LicenseWindow().ShowDialog().Value;
                
                // ShowDialog returns false unless the license window reports acceptance, and
                // declining ends the application.
                if(!show)
                {
                    Application.Current.Shutdown();
                    return false;
                }

                // save the settings
                settingsViewModel.IsLicenseAgreementAccepted = true;
                // The flag is set before saving so that the stored settings skip this dialog on
                // the next start.
                settingsViewModel.SaveSettingsXmlDocument();

                // restart the splash screen
                App.StartSplash();
            }
            return true;
        }
        /// <summary>
        /// The four handlers only set or clear the popup flags, and the views react through the
        /// change notifications.
        /// </summary>
        private void OnShowAboutPopupCommand() { IsAboutPopupOpen = true; }
        private void OnCloseAboutPopupCommand() { IsAboutPopupOpen = false; }
        private void OnShowHowToPopupCommand() { IsHowToPopupOpen = true; }
        private void OnCloseHowToPopupCommand() { IsHowToPopupOpen = false; }
    }
}
