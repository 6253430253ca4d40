using MahApps.Metro.Controls;
using PSADTPackageWizard.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.IO;

using PSADTPackageWizard;

namespace PSADTPackageWizard.ViewModel
{
    public class PackageManagerViewModel : BaseChildViewModel
    {
        /// <summary>
        /// Defines how much ms should the package manager observer wait before it triggers the reload of all packages after a change on the filesystem.
        /// So the package manager observer awaits 5000 ms before it restarts loading of all pachages.
        /// </summary>
        private const int PACKAGELIBRARY_FILESYSTEM_CHANGE_RELOAD_TIMEOUT_MS = 5000;

        #region Members

        // This service is used by the package manager to get the package library tree and a list of packages or package containers
        private IPackageLibraryService _packageLibraryService;

        // This service is used to reload the package library and to create, rename, clone, move or delete packages and package containers
        private IPackageLibraryManager _packageLibraryManager;

        // The package manager only shows one root container. In this root container all other package containers are stored
        private ObservableCollection<PackageContainer> _packageRootContainers;

        // Needed to access flyout form in the mainwindow
        private MainWindowViewModel _mainViewModel;

        // The currently selected package in the package manager (triggered by gui)
        private Package _selectedPackage;

        // The currently selected package container in the package manager (triggered by gui)
        private PackageContainer _selectedPackageContainer;

        // the Package object with the current toolkit. Needed to create new packages
        private Package _packageWithCurrentToolkit;

        // Needed to load package library
        private string _packageLibraryPath;

        // all available package containers
        private ObservableCollection<PackageContainer> _allPackageContainer;

        // all available packages
        private ObservableCollection<Package> _allPackages;

        // String for the name of a subcontainer which gets created by the package library manager umer package manager
        private string _currentAddingPackageContainerName;

        // String for the name of a package container which gets changed
        private string _currentEditingPackageContainerName;

        // Saves the name of the package container before editing
        private string _beforeEditingCurrentPackageContainerName;

        // True, if the name of a package container is invalid. The package container name is invalid if the directory already exists on the file system
        private bool _isCurrentPackageContainerNameNotValid;

        #region UI controle

        // True, if the user wants to create a new package or edit an existing package
        private bool _showingPackageWizard;

        // If true, the dashboard is shown
        private bool _showingDashboard;

        // True, if the user is in the package library page
        private bool _showingPackageLibrary;

        // True, if the user is in the sccm import page
        private bool _showingSccmPackageImport;

        // True, if the user is in the sccm deployment page
        private bool _showingSccmPackageDeployment;

        #endregion UI controle

        #region Filesystem Event triggering control

        // True, if the package library is loading
        private bool _isLoadingPackageLibrary;

        // To listen to the filesystem (Observer pattern)
        private FileSystemWatcher _fileSystemWatcher;

        // To run a task on the ui thread
        private System.Threading.Tasks.TaskScheduler _uiScheduler;

        #endregion Filesystem Event triggering control

        // The flyoutform
        private MahApps.Metro.Controls.Flyout _flyoutForm;

        #endregion Members

        #region Public Properties

        /// <summary>
        /// Is used to collect all package containers which are in the library
        /// </summary>
        public ObservableCollection<PackageContainer> PackageRootContainers
        {
            get
            {
                return this._packageRootContainers;
            }
            set
            {
                this._packageRootContainers = value;
                NotifyPropertyChanged("PackageRootContainers");
            }
        }

        /// <summary>
        /// Is used to collect all package containers which are in the library
        /// </summary>
        public ObservableCollection<PackageContainer> AllPackageContainer
        {
            get
            {
                return this._allPackageContainer;
            }
            set
            {
                this._allPackageContainer = value;
                NotifyPropertyChanged("AllPackageContainer");
            }
        }

        /// <summary>
        /// Is used to collect all packages  which are in the library
        /// </summary>
        public ObservableCollection<Package> AllPackages
        {
            get
            {
                return this._allPackages;
            }
            set
            {
                this._allPackages = value;
                NotifyPropertyChanged("AllPackages");
            }
        }

        /// <summary>
        /// Getter and setter is needed to bind the current selected package in the treeview of the package manager
        /// </summary>
        public Package SelectedPackage
        {
            get
            {
                return this._selectedPackage;
            }
            set
            {
                this._selectedPackage = value;
                // Selecting a package clears the container selection. Both notifications are
                // raised so that bindings and command checks see only one selected item.
                this._selectedPackageContainer = null;
                this.NotifyPropertyChanged("SelectedPackageContainer");
                this.NotifyPropertyChanged("SelectedPackage");
            }
        }

        /// <summary>
        /// Getter and setter is needed to bind the current selected package container in the treeview of the package manager
        /// </summary>
        public PackageContainer SelectedPackageContainer
        {
            get
            {
                return this._selectedPackageContainer;
            }
            set
            {
                this._selectedPackageContainer = value;
                // Selecting a container clears the package selection. Edit, remove, move, import
                // and deploy all decide what to act on from which of the two is non-null.
                this._selectedPackage = null;
                this.NotifyPropertyChanged("SelectedPackage");
                this.NotifyPropertyChanged("SelectedPackageContainer");
            }
        }

        /// <summary>
        /// The name which is typed in by the user to create a new package container
        /// </summary>
        public string CurrentAddingPackageContainerName
        {
            get
            {
                return this._currentAddingPackageContainerName;
            }
            set
            {
                this._currentAddingPackageContainerName = value;
                NotifyPropertyChanged("CurrentAddingPackageContainerName");
            }
        }

        /// <summary>
        /// The name which is typed in by the user to edit a package container
        /// </summary>
        public string CurrentEditingPackageContainerName
        {
            get
            {
                return this._currentEditingPackageContainerName;
            }
            set
            {
                this._currentEditingPackageContainerName = value;
                NotifyPropertyChanged("CurrentEditingPackageContainerName");
            }
        }

        /// <summary>
        /// This property is true, if the entered name of a package container is not valid. This means, that a directory with this name
        /// already exists on the filesystem
        /// </summary>
        public bool IsCurrentPackageContainerNameNotValid
        {
            get
            {
                return this._isCurrentPackageContainerNameNotValid;
            }
            set
            {
                this._isCurrentPackageContainerNameNotValid = value;
                NotifyPropertyChanged("IsCurrentPackageContainerNameNotValid");
            }
        }

        /// <summary>
        /// If true, the PackageWizard is shown
        /// </summary>
        public bool ShowingPackageWizard
        {
            get
            {
                return this._showingPackageWizard;
            }
            set
            {
                this._showingPackageWizard = value;

                // Filesystem observer is just active, when the user is in the package library
                if (this._fileSystemWatcher != null)
                {
                    // The null check matters because the constructor sets this property before the
                    // watcher exists. Opening the wizard stops the watcher, and closing it
                    // restarts the watcher.
                    if (this._showingPackageWizard)
                        this.StopWatchingFilesystem();
                    else
                        this.StartWatchingFilesystem();
                }

                NotifyPropertyChanged("ShowingPackageWizard");
            }
        }

        /// <summary>
        /// If true, the Dashboard is shown
        /// </summary>
        public bool ShowingDashboard
        {
            get
            {
                return this._showingDashboard;
            }
            set
            {
                this._showingDashboard = value;
                NotifyPropertyChanged("ShowingDashboard");
            }
        }

        /// <summary>
        /// If true, the PackageLibrary is shown
        /// </summary>
        public bool ShowingPackageLibrary
        {
            get
            {
                return this._showingPackageLibrary;
            }
            set
            {
                this._showingPackageLibrary = value;
                NotifyPropertyChanged("ShowingPackageLibrary");
            }
        }

        /// <summary>
        /// If true, the sccm package import view is shown
        /// </summary>
        public bool ShowingSccmPackageImport
        {
            get
            {
                return this._showingSccmPackageImport;
            }
            set
            {
                this._showingSccmPackageImport = value;
                NotifyPropertyChanged("ShowingSccmPackageImport");
            }
        }

        /// <summary>
        /// If true, the sccm package deploy view is shown
        /// </summary>
        public bool ShowingSccmPackageDeployment
        {
            get
            {
                return this._showingSccmPackageDeployment;
            }
            set
            {
                this._showingSccmPackageDeployment = value;
                NotifyPropertyChanged("ShowingSccmPackageDeployment");
            }
        }

        #endregion Public Properties

        #region Commands

        /// <summary>
        /// This command is called if a user right clicks a package or package container and wants to open it in the windows explorer to
        /// e.g. delete it
        /// </summary>
        public ICommand OpenInExplorerCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to add a subcontainer (by clicking a button)
        /// </summary>
        public ICommand AddPackageContainerCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to add a package (by clicking a button)
        /// </summary>
        public ICommand AddPackageCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to edit a package container or a package (by clicking a button)
        /// </summary>
        public ICommand EditCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to edit a package (by clicking a button)
        /// </summary>
        public ICommand EditPackageCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to edit a package container (by clicking a button)
        /// </summary>
        public ICommand EditPackageContainerCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to clone a package (by clicking a button)
        /// </summary>
        public ICommand ClonePackageCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to move a package container or a package (by clicking a button)
        /// </summary>
        public ICommand MoveCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to delete a package container or a package (by clicking a button)
        /// </summary>
        public ICommand RemoveCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to delete a package container (by clicking a button)
        /// </summary>
        public ICommand RemovePackageContainerCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to delete a package (by clicking a button)
        /// </summary>
        public ICommand RemovePackageCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to show the flyout form to add a subcontainer (by clicking a button)
        /// </summary>
        public ICommand ShowAddPackageContainerFlyoutFormCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to show the flyout form to edit a package container (by clicking a button)
        /// </summary>
        public ICommand ShowEditPackageContainerFlyoutFormCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to close the flyout form (by clicking a button)
        /// </summary>
        public ICommand CancelFlyoutFormCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to go to the sccm package import (by clicking a button)
        /// </summary>
        public ICommand ShowImportPackageSccmViewCommand { get; set; }

        /// <summary>
        /// This command is called if a user wants to go to the sccm package deploymet (by clicking a button)
        /// </summary>
        public ICommand ShowDeployPackageSccmViewCommand { get; set; }

        #endregion Commands

        #region ClassMethods

        public PackageManagerViewModel(BaseParentViewModel mainWindowViewModel, IPackageLibraryService packageLibraryService, IPackageLibraryManager packageLibraryManager) : base (mainWindowViewModel)
        {
            _packageLibraryService = packageLibraryService;
            _packageLibraryManager = packageLibraryManager;
            _mainViewModel = mainWindowViewModel as MainWindowViewModel; // Needed to get access to flyout
            mainWindowViewModel.AddChildViewModel(this);

            this.InitCommunication();

            System.Threading.Thread.Sleep(200);
            // At this point _packageLibraryPath is set only if the PackageLibraryPathLoaded
            // message was delivered while InitCommunication registered its handlers. Otherwise it
            // is null and LoadPackageLibrary returns without loading anything.
            if (_packageLibraryPath == null || _packageLibraryPath == "")
            {
                System.Threading.Thread.Sleep(500);             
            }
            else
            {
                System.Threading.Thread.Sleep(500);
                App.splashScreen.AddMessage("Loading package library");
                System.Threading.Thread.Sleep(1000);
            }

            // First read packages and package containers from package library
            LoadPackageLibrary(_packageLibraryPath);

            // Show choosabele content in window
            this.ShowingPackageWizard = false;
            this.ShowingDashboard = true;
            this.ShowingPackageLibrary = true;
            this.ShowingSccmPackageImport = false;
            this.ShowingSccmPackageDeployment = false;

            // Init the possible commands in the package manager
            this.InitCommands();

            App.splashScreen.AddMessage("Showing user interface");
            System.Threading.Thread.Sleep(500);

            // Finish the splash screen and show the gui
            App.splashScreen.LoadComplete();

            // Add observer if the filesystem changes to automatically refresh the package library
            _uiScheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
            // The watcher is created only after the first load, so building the tree cannot
            // trigger a reload of itself. If the path is null or missing, no watcher is created
            // and the field stays null.
            this.InitFileSystemWatcher(_packageLibraryPath);
        }

        private void InitCommands()
        {
            // Define delegate command of package manager view
            this.OpenInExplorerCommand = new DelegateCommand((param) => this.OnOpenInExplorerCommand());
            this.AddPackageCommand = new DelegateCommand((param) => this.OnAddPackageCommand(param), (param) => this.OnCanAddPackageCommand(param));
            this.AddPackageContainerCommand = new DelegateCommand((param) => this.OnAddPackageContainerCommand());
            this.EditCommand = new DelegateCommand((param) => this.OnEditCommand(), (param) => this.OnCanEditCommand());
            this.EditPackageCommand = new DelegateCommand((param) => this.OnEditPackageCommand(param));
            this.EditPackageContainerCommand = new DelegateCommand((param) => this.OnEditPackageContainerCommand());
            ClonePackageCommand = new DelegateCommand((param) => this.OnClonePackageCommand(), (param) => this.OnCanClonePackageCommand());
            MoveCommand = new DelegateCommand((param) => this.OnMoveCommand(param));
            ShowAddPackageContainerFlyoutFormCommand = new DelegateCommand((param) => this.OnShowAddPackageContainerFlyoutCommand(), (param) => this.OnCanShowAddPackageContainerFlyoutCommand());
            ShowEditPackageContainerFlyoutFormCommand = new DelegateCommand((param) => this.OnShowEditPackageContainerFlyoutCommand());
            CancelFlyoutFormCommand = new DelegateCommand((param) => this.OnCancelFlyoutFormCommand());
            RemoveCommand = new DelegateCommand((param) => this.OnRemoveCommand(), (param) => this.OnCanRemoveCommand());
            RemovePackageContainerCommand = new DelegateCommand((param) => this.OnRemovePackageContainerCommand());
            RemovePackageCommand = new DelegateCommand((param) => this.OnRemovePackageCommand());
            ShowImportPackageSccmViewCommand = new DelegateCommand((param) => this.OnShowImportPackageSccmViewCommand(), (param) => this.OnCanShowImportPackageSccmViewCommand());
            ShowDeployPackageSccmViewCommand = new DelegateCommand((param) => this.OnShowDeployPackageSccmViewCommand(), (param) => this.OnCanShowDeployPackageSccmViewCommand());
        }

        /// <summary>
        /// Init communication via Communicator to e.g. reload package library after change of package manager workspace
        /// </summary>
        private void InitCommunication()
        {
            // Get toolkit instance
            Communicator.Register(new ViewModelMessage(ViewModelMessages.ToolkitLoaded), (toolkitObj) =>
            {
                _packageWithCurrentToolkit = new Package(toolkitObj as PSADToolkit);
            });

            Communicator.Register(new ViewModelMessage(ViewModelMessages.ToolkitChanged), (toolkitObj) =>
            {
                _packageWithCurrentToolkit = new Package(toolkitObj as PSADToolkit);
            });

            // Init library loading 
            // Set _packageLibraryPath, so LoadPackageLibrary will be called immediately and the package manager is able to show the package library
            Communicator.Register(new ViewModelMessage(ViewModelMessages.PackageLibraryPathLoaded), (path) =>
            {
                // This only stores the path. The constructor reads it right after
                // InitCommunication, so this message must arrive before the constructor continues,
                // or the first load is skipped.
                _packageLibraryPath = path as string;
            });

            // Reload package library
            Communicator.Register(new ViewModelMessage(ViewModelMessages.PackageLibraryPathChanged), async (path) =>
            {
                _packageLibraryPath = path as string;
                // The load is awaited on the UI scheduler before the old watcher is disposed and a
                // new one is created for the new path.
                await Task.Factory.StartNew(() => this.LoadPackageLibrary(_packageLibraryPath), System.Threading.CancellationToken.None, TaskCreationOptions.None, _uiScheduler);
                // The old watcher is disposed before the new one is created, so events from the
                // previous library stop queuing reloads. A missing folder keeps the old library
                // loaded, and its watcher with it.
                if (_fileSystemWatcher != null && Directory.Exists(_packageLibraryPath)) _fileSystemWatcher.Dispose();
                this.InitFileSystemWatcher(_packageLibraryPath);
            });


            // In return of clicking cancel or save button in package wizard, show dashboard again
            Communicator.Register(new ViewModelMessage(ViewModelMessages.EditingPackageSaved), (obj) =>
            {
                this.ShowingPackageWizard = false;
                this.ShowingDashboard = true;
                this.ShowingPackageLibrary = true;
                this.ShowingSccmPackageImport = false;
                this.ShowingSccmPackageDeployment = false;
            });

            // In return of clicking cancel or save button in package wizard, show dashboard again
            Communicator.Register(new ViewModelMessage(ViewModelMessages.EditingPackageCanceled), (obj) =>
            {
                this.ShowingPackageWizard = false;
                this.ShowingDashboard = true;
                this.ShowingPackageLibrary = true;
                this.ShowingSccmPackageImport = false;
                this.ShowingSccmPackageDeployment = false;
            });
        }

        /// <summary>
        /// Inits the FileSystemWatcher
        /// </summary>
        /// <param name="path"></param>
        private void InitFileSystemWatcher(string path)
        {
            // If there is no valid packagelibrary path do nothing
            if (path == null || !Directory.Exists(path)) return;

            _fileSystemWatcher = new FileSystemWatcher(path);
            _fileSystemWatcher.IncludeSubdirectories = true;

            _fileSystemWatcher.Deleted += new FileSystemEventHandler(this.PackageLibraryFileSystemWatcher_Deleted);
            _fileSystemWatcher.Renamed += new RenamedEventHandler(this.PackageLibraryFileSystemWatcher_Renamed);
            _fileSystemWatcher.Created += new FileSystemEventHandler(this.PackageLibraryFileSystemWatcher_Created);

            this.StartWatchingFilesystem();
        }

        /// <summary>
        /// Starts watching filesystem with fileSystemWatcher for change of library with events
        /// </summary>
        public void StartWatchingFilesystem()
        {
            _fileSystemWatcher.EnableRaisingEvents = true;
        }

        public void StopWatchingFilesystem()
        {
            _fileSystemWatcher.EnableRaisingEvents = false;
        }

        private List<System.Action> _filesystemChangeTaskActions = new List<Action>();

        /// <summary>
        /// Waits a defined timeout and then re-loads the package library
        /// </summary>
        /// <param name="timeoutInMilliseconds"></param>
        /// <returns></returns>
        public async Task ReloadPackageLibraryAfterFilesystemChange(int timeoutInMilliseconds)
        {
            // Each filesystem event adds one action and then waits here. After the wait the oldest
            // action is removed, and the reload runs only when none are left, so a burst of events
            // causes a single reload, timed from the last event. For example, events at 0, 1000
            // and 2000 ms finish waiting at 5000 (two left), 6000 (one left) and 7000 ms (none
            // left), so the library reloads once at 7000 ms.
            await Task.Delay(timeoutInMilliseconds);
            // The events arrive on thread-pool threads, so the list is only touched under its lock.
            Action firstAction;
            bool isLastAction;
            lock (_filesystemChangeTaskActions)
            {
                firstAction = _filesystemChangeTaskActions.First();
                _filesystemChangeTaskActions.Remove(firstAction);
                isLastAction = _filesystemChangeTaskActions.Count == 0;
            }

            // Only do the reload at the last time a filesystem event change was fired
            if (isLastAction)
            {
                // FileSystemWatcher raises its events off the UI thread, so the reload is posted
                // to the UI scheduler. The collections it replaces are bound to the tree view.
                await Task.Factory.StartNew(firstAction, System.Threading.CancellationToken.None, TaskCreationOptions.None, _uiScheduler);               
            }
        }

        /// <summary>
        /// Event gets thrown when a file/folder is created in the filesystem
        /// </summary>
        private async void PackageLibraryFileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // The queued action reads _packageLibraryPath when it runs, not when it is queued, so
            // a path change during the wait reloads the new path.
            lock (_filesystemChangeTaskActions) _filesystemChangeTaskActions.Add(() => LoadPackageLibrary(_packageLibraryPath));
            // Only re-load package library after X seconds, otherwise there is a very high lag
            await ReloadPackageLibraryAfterFilesystemChange(PACKAGELIBRARY_FILESYSTEM_CHANGE_RELOAD_TIMEOUT_MS);
        }

        /// <summary>
        /// Event gets thrown when a file/folder is renamed in the filesystem
        /// </summary>
        private async void PackageLibraryFileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            lock (_filesystemChangeTaskActions) _filesystemChangeTaskActions.Add(() => LoadPackageLibrary(_packageLibraryPath));
            // Only re-load package library after X seconds, otherwise there is a very high lag
            await ReloadPackageLibraryAfterFilesystemChange(PACKAGELIBRARY_FILESYSTEM_CHANGE_RELOAD_TIMEOUT_MS);
        }

        /// <summary>
        /// Event gets thrown when a file/folder is deleted in the filesystem
        /// </summary>
        private async void PackageLibraryFileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            lock (_filesystemChangeTaskActions) _filesystemChangeTaskActions.Add(() => LoadPackageLibrary(_packageLibraryPath));
            // Only re-load package library after X seconds, otherwise there is a very high lag
            await ReloadPackageLibraryAfterFilesystemChange(PACKAGELIBRARY_FILESYSTEM_CHANGE_RELOAD_TIMEOUT_MS);
        }

        /// <summary>
        /// This method loads the package library (all package container and packages, which are directories with PowerShell App Deployment Toolkit inside), reads information like
        /// appname, appvendor, ... from the ps1 file and shows all packages and containers in a tree in the package manager
        /// </summary>
        /// <param name="packageLibraryDirectoryPath">The path of the package library which packages and containers (directories) to be loaded</param>
        private void LoadPackageLibrary(string packageLibraryDirectoryPath)
        {
            _isLoadingPackageLibrary = true;
            // A null or nonexistent path leaves the tree and the lists exactly as they were.
            if (packageLibraryDirectoryPath == null || !Directory.Exists(packageLibraryDirectoryPath)) return;

            // First reload package tree
            this._packageLibraryManager.Reload(packageLibraryDirectoryPath);

            // Load visual packages and containers of _packageRootContainers
            PackageContainer rootContainer = this._packageLibraryService.GetPackageLibraryTree();

            // this.PackageRootContainers must be replaced, otherwhise the treeview won't be refreshed
            this.PackageRootContainers = new ObservableCollection<PackageContainer> ();
            // The tree view always binds to exactly one root, the library root. Other code reads
            // it as PackageRootContainers[0] or _packageRootContainers[0].
            this.PackageRootContainers.Add(rootContainer);

            // (Re-)Load all package containers and packages
            this.AllPackageContainer = new ObservableCollection<PackageContainer>(this._packageLibraryService.GetAllContainer());
            this.AllPackages = new ObservableCollection<Package>(this._packageLibraryService.GetAllPackages());

            // Send all package containers and packages to package wizard (it needs it if it is active)
            if (PackageRootContainers.Count > 0) Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.PackageLibraryLoaded), PackageRootContainers[0]);
            // Listeners such as the package wizard receive the new collection instances. They must
            // take them from these messages, because the collections are replaced on every load.
            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.AllPackageContainerLoaded), AllPackageContainer);
            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.AllPackagesLoaded), AllPackages);

            _isLoadingPackageLibrary = false;
        }

        #region Flyout

        /// <summary>
        /// This method shows a flyout form in the mainwindow
        /// </summary>
        /// <param name="header">The header</param>
        /// <param name="contentGrid">The grid of the flyout</param>
        /// <param name="inputBindings">
        /// Is used to add input bindings (e. g. keyboard shortcuts) to the flyout window
        /// </param>
        private void ShowFlyout(string header, Grid contentGrid, double width = 250, InputBindingCollection inputBindings = null)
        {
            // Prepare flyout
            this._flyoutForm = new Flyout();
            this._flyoutForm.Header = header;
            this._flyoutForm.Content = contentGrid;
            // The flyout is modal, so the user must confirm or cancel before touching the tree.
            this._flyoutForm.IsModal = true;
            this._flyoutForm.Width = width;
            this._flyoutForm.Position = Position.Left;
            this._flyoutForm.Theme = FlyoutTheme.Adapt;
            // The flyout content binds to CurrentAddingPackageContainerName,
            // CurrentEditingPackageContainerName and IsCurrentPackageContainerNameNotValid on this
            // view model.
            this._flyoutForm.DataContext = this;

            // Add Input bindings
            if (inputBindings != null)
            {
                foreach (InputBinding inputBinding in inputBindings)
                {
                    this._flyoutForm.InputBindings.Add(inputBinding);
                }
            }

            // Show flyout
            MetroWindow metroWindow = (MetroWindow)System.Windows.Application.Current.MainWindow;
            // The flyout is added to the main window's Flyouts. CloseFlyout removes this same
            // instance, so only one flyout may be open at a time through _flyoutForm.
            metroWindow.Flyouts.Items.Add(this._flyoutForm);
            this._flyoutForm.IsOpen = true;
        }

        /// <summary>
        /// Method to close flyout form
        /// </summary>
        private void CloseFlyout()
        {
            // Close flyout
            this._flyoutForm.IsOpen = false;

            // Remove flyout
            MetroWindow metroWindow = (MetroWindow)System.Windows.Application.Current.MainWindow;
            metroWindow.Flyouts.Items.Remove(this._flyoutForm);

            // Reset binding properties
            this.CurrentAddingPackageContainerName = "";
            this.CurrentEditingPackageContainerName = "";
            this.IsCurrentPackageContainerNameNotValid = false;
            // _flyoutForm is null whenever no flyout is open.
            this._flyoutForm = null;
        }

        #endregion Flyout

        #region Commands

        /// <summary>
        /// Defines, when the edit command can be called (when the user clicks with the mouse or uses keyboard in package manager)
        /// </summary>
        /// <returns></returns>
        private bool OnCanEditCommand()
        {
            return this.SelectedPackage != null || this.SelectedPackageContainer != null;
        }

        private void OnEditCommand()
        {
            if (this.SelectedPackage != null)
            {
                // A selected package opens the package wizard. Otherwise the selected container
                // gets the rename flyout.
                this.EditPackageCommand.Execute(null);
            }
            else
            {
                this.ShowEditPackageContainerFlyoutFormCommand.Execute(null);
            }
        }

        /// <summary>
        /// Method to edit selected package
        /// </summary>
        private void OnEditPackageCommand(object packageToEditObj)
        {
            // An explicit parameter, as from a double click, overrides the current selection.
            Package packageToEdit = packageToEditObj != null ? packageToEditObj as Package : this.SelectedPackage;

            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.EditPackage), packageToEdit);
            this.ShowingDashboard = false;
            this.ShowingPackageWizard = true;
            this.ShowingPackageLibrary = false;
            this.ShowingSccmPackageImport = false;
            this.ShowingSccmPackageDeployment = false;
        }

        /// <summary>
        /// Method to rename the selected package container
        /// </summary>
        private async void OnEditPackageContainerCommand()
        {
            // The watcher is paused while this view model changes the filesystem itself, so its
            // own rename does not queue a reload. Every exit path below turns it back on.
            this.StopWatchingFilesystem();
            PackageContainer editingPackageContainer = this.SelectedPackageContainer;

            // Start rename process to the via format specified folder
            try
            {
                // The rename runs on the UI scheduler, so the await resumes on the UI thread.
                await Task.Factory.StartNew(() => _packageLibraryManager.Rename(editingPackageContainer, this.CurrentEditingPackageContainerName), System.Threading.CancellationToken.None, TaskCreationOptions.None, _uiScheduler);
            }
            catch (Exception)
            {
                // If directory with this name already exists in filesystem, then stop rename process, write out the message and do nothing
                this.IsCurrentPackageContainerNameNotValid = true;
                this.StartWatchingFilesystem();
                return;
            }

            // Close flyout
            this.CloseFlyout();

            this.StartWatchingFilesystem();
        }


        /// <summary>
        /// Defines, if one can create new packages (The user wants to add new packages here)
        /// </summary>
        private bool OnCanAddPackageCommand(object packageContainerObj)
        {
            // A container must be given as the parameter or be selected, because the new package
            // is placed in it.
            return SelectedPackageContainer != null || packageContainerObj != null;
        }

        /// <summary>
        /// Method to show PackageWizard to create a new package in selected container
        /// </summary>
        private void OnAddPackageCommand(object packageContainerObj)
        {
            // _packageWithCurrentToolkit stays null until a ToolkitLoaded or ToolkitChanged
            // message has arrived.
            if (this._packageWithCurrentToolkit == null)
            {
                System.Windows.Forms.MessageBox.Show("You have to select a valid Toolkit in the Settings to create a new package!");
            }
            else
            {
                Package newPackage = new Package(this._packageWithCurrentToolkit.Toolkit);
                // An explicit container parameter takes precedence over the selected container.
                newPackage.Container = packageContainerObj == null ? this.SelectedPackageContainer : packageContainerObj as PackageContainer;

                Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.AddPackage), newPackage);
                this.ShowingDashboard = false;
                this.ShowingPackageWizard = true;
                this.ShowingPackageLibrary = false;
                this.ShowingSccmPackageImport = false;
                this.ShowingSccmPackageDeployment = false;
            }
        }

        /// <summary>
        /// Defines, if one can clone packages (The user wants to clone packages here)
        /// </summary>
        private bool OnCanClonePackageCommand()
        {
            return this.SelectedPackage != null;
        }

        /// <summary>
        /// Method to clone selected package
        /// </summary>
        private async void OnClonePackageCommand()
        {
            this.StopWatchingFilesystem();

            Package packageToClone = this.SelectedPackage;
            // Clone runs on the default scheduler, off the UI thread. The code after the await
            // continues on the captured UI context, which is required because it changes a bound
            // collection.
            Package clonedPackage = await Task.Factory.StartNew<Package>(() =>
            {
                return _packageLibraryManager.Clone(packageToClone);
            });

            // Set package container of cloned package to container of original package
            clonedPackage.Container = packageToClone.Container;

            // Add package to container
            clonedPackage.Container.Packages.Add(clonedPackage);

            this.StartWatchingFilesystem();
        }

        /// <summary>
        /// Method to move selected package or package container to another container
        /// </summary>
        private void OnMoveCommand(object containerObj)
        {
            this.StopWatchingFilesystem();

            // A null target, as from a drop outside any container, does nothing except restart the
            // watcher.
            if (containerObj == null)
            {
                this.StartWatchingFilesystem();
                return;
            }
            var container = containerObj as PackageContainer;

            // Check if drag and drop is allowed
            DirectoryInfo fileObjectInfoBeforeMove = this.SelectedPackage != null ? this.SelectedPackage.Directory : this.SelectedPackageContainer.Directory;
            string objectName = this.SelectedPackage != null ? this.SelectedPackage.PackageName : this.SelectedPackageContainer.Name;

            string objectInfoAfterMove = System.IO.Path.Combine(container.Directory.FullName, objectName);
            // If the target path equals the current path, the object is already in that container
            // and nothing is moved. For example, package "P" in C:\Lib\A dropped on A gives
            // C:\Lib\A\P on both sides.
            if (objectInfoAfterMove == fileObjectInfoBeforeMove.FullName)
            {
                this.StartWatchingFilesystem();
                return;
            }

            // DragAndDrop validation OK
            try
            {
                if (this.SelectedPackage != null)
                {
                    _packageLibraryManager.Move(this.SelectedPackage, container);
                }
                else
                {
                    _packageLibraryManager.Move(this.SelectedPackageContainer, container);
                }
            }
            catch (IOException e)
            {
                // IOExceptions whose message contains both "access" and "denied" add a hint to the
                // message box. The watcher still restarts.
                if (e.Message.ToLower().Contains("access") && e.Message.ToLower().Contains("denied"))
                {
                    MessageBox.Show("The move process was not successfully executed.\n\nError: " + e.Message + ". \n\nPerhaps you have the object which gets moved open in the windows explorer.");
                }
                else MessageBox.Show("The move process was not successfully executed.\n\nError: " + e.Message);
            }
            this.StartWatchingFilesystem();
        }

        /// <summary>
        /// Method to add new package container (subcontainer) method
        /// </summary>
        private void OnAddPackageContainerCommand()
        {
            this.StopWatchingFilesystem();

            PackageContainer parentContainer = this.SelectedPackageContainer;
            // The new folder path is the selected container's directory joined with the name typed
            // into the flyout.
            string packageContainerFullname = System.IO.Path.Combine(parentContainer.Directory.FullName, this.CurrentAddingPackageContainerName);

            // If directory with same name already exists, then show message in gui and do nothing
            if (Directory.Exists(packageContainerFullname))
            {
                this.IsCurrentPackageContainerNameNotValid = true;
                this.StartWatchingFilesystem();
                return;
            }
            PackageContainer packageContainer = new PackageContainer(packageContainerFullname);
            // The parent link is set before Create, which receives the container with its path and
            // parent already filled in.
            packageContainer.ParentContainer = parentContainer;

            // Add package container to package library
            this._packageLibraryManager.Create(packageContainer);
            // The new container is also added to AllPackageContainer, so it shows up there without
            // waiting for a reload.
            this.AllPackageContainer.Add(packageContainer);

            // Close flyout if everything went well
            this.CloseFlyout();

            this.StartWatchingFilesystem();
        }

        /// <summary>
        /// Method to cancel flyout form command
        /// </summary>
        private void OnCancelFlyoutFormCommand()
        {
            // Close flyout
            this.CloseFlyout();
        }

        /// <summary>
        /// Defines, if the user is allowed to show the add package container flyout
        /// </summary>
        private bool OnCanShowAddPackageContainerFlyoutCommand()
        {
            return SelectedPackageContainer != null;
        }

        /// <summary>
        /// Method to show flyout form to create a new package container
        /// </summary>
        private void OnShowAddPackageContainerFlyoutCommand()
        {
            if (SelectedPackageContainer == null) return;

            // Prepare grid
            bool isRootContainer = SelectedPackageContainer.Directory.FullName == this._packageRootContainers[0].Directory.FullName;
            PackageContainer parentContainer = isRootContainer ? null : SelectedPackageContainer;
            string moveToContainer = (isRootContainer ? "Root" : parentContainer.Name);

            // Prepare flyout
            string header = "Add Container";
            Grid grid = new Grid();
            grid.Margin = new Thickness(10);

            StackPanel stackPanel = new StackPanel();

            // Start: Write name of current selected container
            TextBlock text = new TextBlock();
            text.Name = "moveToContainer";
            text.Text = "Parent: " + moveToContainer;
            stackPanel.Children.Add(text);
            // End: Write name of current selected container

            // Empty line
            stackPanel.Children.Add(new TextBlock());

            // Add name for new container
            text = new TextBlock();
            text.Text = "Name";
            TextBox textBox_name = new TextBox();
            Binding containerNameBinding = new Binding("CurrentAddingPackageContainerName");
            containerNameBinding.Mode = BindingMode.TwoWay;
            containerNameBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            textBox_name.SetBinding(TextBox.TextProperty, containerNameBinding);
            stackPanel.Children.Add(text);
            stackPanel.Children.Add(textBox_name);

            // Empty line
            stackPanel.Children.Add(new TextBlock());

            // Start: Informationtext for user if name is not valid
            text = new TextBlock();
            text.Text = "The name is already in use.";
            text.Foreground = Brushes.Red;

            // Start: Set binding to show or hide information text
            Binding nameIsInvalidBinding = new Binding("IsCurrentPackageContainerNameNotValid");
            nameIsInvalidBinding.Mode = BindingMode.TwoWay;
            nameIsInvalidBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            nameIsInvalidBinding.Converter = new Converter.BoolToVisibility();
            text.SetBinding(TextBlock.VisibilityProperty, nameIsInvalidBinding);
            // End: Set binding to show or hide information text

            stackPanel.Children.Add(text);
            // End: Informationtext for user if name is not valid

            // Empty line
            stackPanel.Children.Add(new TextBlock());

            // Start: Confirm and cancel buttons
            Button confirmButton = new Button();
            confirmButton.Width = 100;
            confirmButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            confirmButton.Content = "Add";
            confirmButton.Command = this.AddPackageContainerCommand;

            Button cancelButton = new Button();
            cancelButton.Width = 100;
            cancelButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            cancelButton.Content = "Cancel";
            cancelButton.Command = this.CancelFlyoutFormCommand;

            // Add confirm and cancel buttons to a grid
            Grid buttonGrid = new Grid();
            buttonGrid.Children.Add(confirmButton);
            buttonGrid.Children.Add(cancelButton);

            stackPanel.Children.Add(buttonGrid);
            // End: Confirm and cancel buttons

            grid.Children.Add(stackPanel);

            // The name field starts empty each time the add flyout opens.
            this.CurrentAddingPackageContainerName = "";

            // Add input bindings for return and esc
            InputBindingCollection inputBindings = new InputBindingCollection();
            InputGesture keyboardReturn = new KeyGesture(Key.Return);
            InputBinding keyboardAddPackageContainer = new InputBinding(this.AddPackageContainerCommand, keyboardReturn);
            InputGesture keyboardEsc = new KeyGesture(Key.Escape);
            InputBinding keyboardCancelFlyoutForm = new InputBinding(this.CancelFlyoutFormCommand, keyboardEsc);
            inputBindings.Add(keyboardAddPackageContainer);
            inputBindings.Add(keyboardCancelFlyoutForm);

            // Show flyout
            this.ShowFlyout(header, grid, 250, inputBindings);
        }

        /// <summary>
        /// Method to show flyout form to edit the selected package container
        /// </summary>
        private void OnShowEditPackageContainerFlyoutCommand()
        {
            if (this.SelectedPackageContainer == null) return;

            // Prepare grid
            bool isRootContainer = this.SelectedPackageContainer.Directory.Parent.FullName == this._packageRootContainers[0].Directory.FullName;
            string moveToContainer = SelectedPackageContainer.Directory.Parent.Name;
            moveToContainer = (isRootContainer ? "Root" : moveToContainer);

            // Prepare flyout
            string header = "Edit Container";
            Grid grid = new Grid();
            grid.Margin = new Thickness(10);

            StackPanel stackPanel = new StackPanel();

            // Start: Write name of current selected container
            TextBlock text = new TextBlock();
            text.Name = "moveToContainer";
            text.Text = "Parent: " + moveToContainer;
            stackPanel.Children.Add(text);
            // End: Write name of current selected container

            // Empty line
            stackPanel.Children.Add(new TextBlock());

            // Add name for new container
            text = new TextBlock();
            text.Text = "Name";
            TextBox textBox_name = new TextBox();
            Binding containerNameBinding = new Binding("CurrentEditingPackageContainerName");
            containerNameBinding.Mode = BindingMode.TwoWay;
            containerNameBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            textBox_name.SetBinding(TextBox.TextProperty, containerNameBinding);
            stackPanel.Children.Add(text);
            stackPanel.Children.Add(textBox_name);

            // Empty line
            stackPanel.Children.Add(new TextBlock());

            // Start: Informationtext for user if name is not valid
            text = new TextBlock();
            text.Text = "The name is already in use.";
            text.Foreground = Brushes.Red;

            // Start: Set binding to show or hide information text
            Binding nameIsInvalidBinding = new Binding("IsCurrentPackageContainerNameNotValid");
            nameIsInvalidBinding.Mode = BindingMode.TwoWay;
            nameIsInvalidBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            nameIsInvalidBinding.Converter = new Converter.BoolToVisibility();
            text.SetBinding(TextBlock.VisibilityProperty, nameIsInvalidBinding);
            // End: Set binding to show or hide information text

            stackPanel.Children.Add(text);
            // End: Informationtext for user if name is not valid

            // Empty line
            stackPanel.Children.Add(new TextBlock());

            // Start: Confirm and cancel buttons
            Button confirmButton = new Button();
            confirmButton.Width = 100;
            confirmButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            confirmButton.Content = "Edit";
            confirmButton.Command = this.EditPackageContainerCommand;

            Button cancelButton = new Button();
            cancelButton.Width = 100;
            cancelButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            cancelButton.Content = "Cancel";
            cancelButton.Command = this.CancelFlyoutFormCommand;

            // Add confirm and cancel buttons to a grid
            Grid buttonGrid = new Grid();
            buttonGrid.Children.Add(confirmButton);
            buttonGrid.Children.Add(cancelButton);

            stackPanel.Children.Add(buttonGrid);
            // End: Confirm and cancel buttons

            grid.Children.Add(stackPanel);

            this.CurrentEditingPackageContainerName = SelectedPackageContainer.Name;
            // The name before editing is kept next to the editable copy that the text box changes.
            _beforeEditingCurrentPackageContainerName = SelectedPackageContainer.Name;

            // Add input bindings for return and esc
            InputBindingCollection inputBindings = new InputBindingCollection();
            InputGesture keyboardReturn = new KeyGesture(Key.Return);
            InputBinding keyboardEditPackageContainer = new InputBinding(this.EditPackageContainerCommand, keyboardReturn);
            InputGesture keyboardEsc = new KeyGesture(Key.Escape);
            InputBinding keyboardCancelFlyoutForm = new InputBinding(this.CancelFlyoutFormCommand, keyboardEsc);
            inputBindings.Add(keyboardEditPackageContainer);
            inputBindings.Add(keyboardCancelFlyoutForm);

            // Show flyout
            this.ShowFlyout(header, grid, 250, inputBindings);
        }

        /// <summary>
        /// Defines, when the remove command can be called (when the user clicks with the mouse or uses keyboard in package manager)
        /// </summary>
        private bool OnCanRemoveCommand()
        {

            // Remove needs either a package or a container selected.
            return SelectedPackage != null || SelectedPackageContainer != null;
        }

        /// <summary>
        /// Method removes a package container or package from the file system (+ package library manager)
        /// </summary>
        private void OnRemoveCommand()
        {
            this.StopWatchingFilesystem();
            if (this.SelectedPackage != null)
            {
                // Package and container are mutually exclusive in the selection, so at most one
                // branch runs.
                this.RemovePackageCommand.Execute(null);
            }
            else if (this.SelectedPackageContainer != null)
            {
                this.RemovePackageContainerCommand.Execute(null);
            }

            this.StartWatchingFilesystem();
        }

        /// <summary>
        /// Method removes a package container from the file system and package library manager
        /// </summary>
        private void OnRemovePackageContainerCommand()
        {
            _packageLibraryManager.Delete(this.SelectedPackageContainer);
        }

        /// <summary>
        /// Method removes a package from the file system and package library manager
        /// </summary>
        private void OnRemovePackageCommand()
        {
            // This deletes the current selection. OnRemoveCommand stops and restarts the watcher
            // around this call, so calling it through RemoveCommand avoids a filesystem-triggered
            // reload.
            _packageLibraryManager.Delete(this.SelectedPackage);
        }

        /// <summary>
        /// Method to open a package or container in windows explorer
        /// </summary>
        private void OnOpenInExplorerCommand()
        {
            string path = "";

            // A package wins over a container. With nothing selected, no process is started.
            if (SelectedPackage != null)
                path = SelectedPackage.Directory.FullName;
            else if (SelectedPackageContainer != null)
                path = SelectedPackageContainer.Directory.FullName;
            else
                return;

            // Process.Start on a directory path opens it in the shell's default handler, which is
            // the Windows Explorer.
            System.Diagnostics.Process.Start(path);
        }

        /// <summary>
        /// Defines, if the import package in sccm command can be executed
        /// </summary>
        /// <returns></returns>
        private bool OnCanShowImportPackageSccmViewCommand()
        {
            // Import and deploy are disabled while the package wizard is shown.
            return (SelectedPackage != null ||
                SelectedPackageContainer != null) && 
                !ShowingPackageWizard;
        }

        /// <summary>
        /// Method to call to import packages in sccm
        /// </summary>
        private void OnShowImportPackageSccmViewCommand()
        {
            // Get packages to import
            System.Collections.Generic.List<Package> packages = new System.Collections.Generic.List<Package>();
            if (this.SelectedPackageContainer != null)
                packages.AddRange(SelectedPackageContainer.Packages);
            else
                packages.Add(SelectedPackage);

            // Add callback to go back to package manager if import package in sccm is canceled
            Communicator.Register(new ViewModelMessage(ViewModelMessages.ImportPackageInSccmCanceled), (param) =>
            {
                this.ShowingDashboard = true;
                this.ShowingPackageWizard = false;
                this.ShowingPackageLibrary = true;
                this.ShowingSccmPackageImport = false;
                this.ShowingSccmPackageDeployment = false;
            });

            // Send packages to import view
            foreach (Package p in packages)
            {
                // Packages are sent one message each, before the import view is shown.
                Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.ImportPackageInSccm), p);
            }

            // Show sccm import package view
            this.ShowingDashboard = false;
            this.ShowingPackageWizard = false;
            this.ShowingPackageLibrary = false;
            this.ShowingSccmPackageImport = true;
            this.ShowingSccmPackageDeployment = false;
        }

        /// <summary>
        /// Defines, if the deploy package in sccm command can be called
        /// </summary>
        private bool OnCanShowDeployPackageSccmViewCommand()
        {
            return (SelectedPackage != null ||
                SelectedPackageContainer != null) && 
                !ShowingPackageWizard;
        }

        /// <summary>
        /// Method to call to deploy Package in sccm
        /// </summary>
        private void OnShowDeployPackageSccmViewCommand()
        {
            System.Collections.Generic.List<Package> packages = new System.Collections.Generic.List<Package>();
            if (this.SelectedPackageContainer != null)
                packages.AddRange(SelectedPackageContainer.Packages);
            else
                packages.Add(SelectedPackage);

            // Add callback to go back to package manager if deploy package in sccm is canceled
            Communicator.Register(new ViewModelMessage(ViewModelMessages.DeployPackageInSccmCanceled), (param) =>
            {
                this.ShowingDashboard = true;
                this.ShowingPackageWizard = false;
                this.ShowingPackageLibrary = true;
                this.ShowingSccmPackageImport = false;
                this.ShowingSccmPackageDeployment = false;
            });

            // Send packages to deploy in sccm
            foreach (Package p in packages)
            {
                Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.DeployPackageInSccm), p);
            }
            
            this.ShowingDashboard = false;
            this.ShowingPackageWizard = false;
            this.ShowingPackageLibrary = false;
            this.ShowingSccmPackageImport = false;
            this.ShowingSccmPackageDeployment = true;
        }
        #endregion Commands

        #endregion ClassMethods
    }
}
