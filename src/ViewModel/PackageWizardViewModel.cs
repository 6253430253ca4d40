/*
 * Drives a five-step wizard that edits one Package at a time. The steps are the package contents
 * with MSI detection, the application variables, install script code, uninstall script code and
 * completion. AddPackage and EditPackage messages open a package, but first offer to save or
 * reload the one already open. Every step change goes through the CurrentStepIndex setter, so
 * moving forward runs the same checks and MSI selection as the Next button. A function builder
 * turns a toolkit function and its parameter values into a command line. That line can be appended
 * to a chosen script phase, and it is kept in a history that CacheManager persists. Saving runs on
 * background tasks, and IsSaving blocks it from starting again while it runs.
 */
using MahApps.Metro.Controls.Dialogs;
using PSADTPackageWizard.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace PSADTPackageWizard.ViewModel
{
    /// <summary>
    /// View model for the wizard view. It registers itself with its parent view model and reacts to
    /// AddPackage and EditPackage messages. Initialize resets most builder, history and test-run
    /// state each time another package is opened.
    /// </summary>
    public class PackageWizardViewModel : BaseChildViewModel
    {

        /// <summary>
        /// Used only by ReloadPackage, which reloads the package from its source so that unsaved
        /// edits are dropped.
        /// </summary>
        private IPackageRepository _packageRepository;
        /// <summary>
        /// Writes the package in SavePackage; that call runs on a background task.
        /// </summary>
        private IPackageLibraryManager _packageLibraryManager;
        /// <summary>
        /// Maps the PackageType display name to the short code that starts the generated package
        /// name. A PackageType that is not one of these keys makes GeneratePackageName throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> _allAvailablePackageTypeEntries = new Dictionary<string, string> { { "Application", "APP" }, { "User Configuration", "USR" }, { "System Configuration", "SYS" }, { "Driver", "DRV" } };
        /// <summary>
        /// Maps the AppTargetOS value to the code used in the generated package name, e.g. "Windows
        /// 10" becomes "W10". Lookups use the exact key text.
        /// </summary>
        private Dictionary<string, string> _allAvailableOSEntries = new Dictionary<string, string> { { "Any", "Any" }, { "Windows 7", "W7" }, { "Windows 8", "W8" }, { "Windows 8.1", "W81" }, { "Windows 10", "W10" }, { "Windows Server 2008", "W2K8" }, { "Windows Server 2008 R2", "W2K8R2" }, { "Windows Server 2012", "W2K12" }, { "Windows Server 2012 R2", "W2K12R2" }, { "Windows Server 2016", "W2K16" }, { "Windows Server 2019", "W2K19" } };
        private List<string> _allSteps;
        /// <summary>
        /// Starts at 0, so the first CurrentStepIndex = 0 in Initialize is neither an increment nor
        /// a decrement. That call runs before InitCommands, and because of this it never touches
        /// the step commands while they are still null.
        /// </summary>
        private int _currentStepIndex = 0;
        private string _currentStepName;
        private bool _isEditingPackage = false;
        /// <summary>
        /// True while SavePackage runs. OnSaveCommand and OnGeneratePackageNameCommand return at
        /// once while it is set.
        /// </summary>
        private bool _isSaving = false;

        private PSADToolkit _toolkit;
        private CacheManager _cacheManager;
        private Package _currentPackage;
        private ObservableCollection<FileInfo> _selectedFiles;
        private ObservableCollection<FileInfo> _selectedSupportFiles;
        private ObservableCollection<DirectoryInfo> _selectedDirectories;
        private PSADTAppVariable _selectedCustomVariable;
        private PSADTAppVariable _newCustomVariable;
        private MSIFileInfo _selectedMSIFile;
        private PSADTFunction _selectedToolkitFunction;
        private ObservableCollection<PSADTVariable> _selectedToolkitFunctionParameters;
        private PSADTVariable _curEditingSelectedToolkitFunctionParameter;
        private bool _isFunctionDescriptionPopupOpen;
        private PSADTFunction _functionOfPopup;
        private string _functionFilterText;
        private ICollectionView _filteredToolkitFunctions;
        private string _scriptCommandLine;
        private ObservableCollection<string> _scriptCommandHistory;
        /// <summary>
        /// Index of the visible function-builder page. ShowFunctionBuilderStepCommand sets it from
        /// a string parameter, and ResetFunctionBuilder sets it back to 0.
        /// </summary>
        private int _currentFunctionBuilderStep;
        private DirectoryInfo _selectedValueBrowserDirectoriesDirectory;
        private FileInfo _selectedValueBrowserFilesFile;
        private FileInfo _selectedValueBrowserSupportFilesFile;
        private PSADTVariable _selectedValueBrowserEnvironmentVariable;
        private PSADTVariable _selectedValueBrowserScriptDirectoryVariable;
        private int _currentValueBrowserTabIndex;
        private string _selectedValueBrowserValue;
        /// <summary>
        /// Values 0, 1 and 2 select the pre-installation, installation and post-installation script
        /// code that AddScriptCommandLine appends to. A successful install test sets 3, which no
        /// append case handles.
        /// </summary>
        private int _deploymentInstallationScriptCodeIndex;
        /// <summary>
        /// Same meaning for the uninstallation phases. It is set to 3 after a successful uninstall
        /// test.
        /// </summary>
        private int _deploymentUninstallationScriptCodeIndex;
        private TestRun _installationTestrun;
        private TestRun _uninstallationTestrun;
        /// <summary>
        /// Copied into each TestRun that the install and uninstall test commands create.
        /// </summary>
        private bool _useDeployApplicationExe;

        #region Public properties

        /// <summary>
        /// CheckIfCurrentStepIs and GoToStep compare these five step names as literal strings
        /// throughout this class. Renaming an entry means changing every such call.
        /// </summary>
        public List<string> AllSteps
        {
            get
            {
                return _allSteps;
            }
            set
            {
                _allSteps = value;
                NotifyPropertyChanged(nameof(AllSteps));
            }
        }
        public int CurrentStepIndex
        {
            get
            {
                return _currentStepIndex;
            }
            set
            {
                // Moving forward runs OnNextStepCommand with false, and moving back runs
                // OnPreviousStepCommand with false. Either handler does its step work without
                // changing the index itself, and the new value is stored after it returns.
                // Example: when NextStepCommand itself moves from 0 to 1, this setter runs the
                // Package-step handler a second time with false before storing 1.
                var isIncrement = value > _currentStepIndex;
                var isDecrement = value < _currentStepIndex;

                if (isIncrement && !isDecrement)
                    NextStepCommand.Execute(false);
                else if (isDecrement && !isIncrement)
                    PreviousStepCommand.Execute(false);
                

                _currentStepIndex = value;
                // Whenever the index is set while on Completion, the deployment script is rebuilt
                // from its parts. This happens even when the value has not changed.
                if (CheckIfCurrentStepIs("Completion")) CurrentPackage.DeploymentScript.RefreshScriptCode();
                NotifyPropertyChanged(nameof(CurrentStepIndex));
            }
        }
        public string CurrentStepName
        {
            get
            {
                return _currentStepName;
            }
            set
            {
                _currentStepName = value;
                NotifyPropertyChanged(nameof(CurrentStepName));
            }
        }
        /// <summary>
        /// False for a package opened by AddPackage and true for one opened by EditPackage. It
        /// decides whether SaveCache records vendor, name and author, and which rule
        /// CheckUniquenessOfPackageName applies.
        /// </summary>
        public bool IsEditingPackage
        {
            get
            {
                return _isEditingPackage;
            }
            set
            {
                _isEditingPackage = value;
                NotifyPropertyChanged(nameof(IsEditingPackage));
            }
        }
        public bool IsSaving
        {
            get
            {
                return _isSaving;
            }
            set
            {
                _isSaving = value;
                NotifyPropertyChanged(nameof(IsSaving));
            }
        }



        public PSADToolkit Toolkit
        {
            get 
            {
                return _toolkit; 
            }
            set
            {
                _toolkit = value;
                // Each assignment replaces FilteredToolkitFunctions with the default view of the
                // new toolkit's Functions and applies the filter again. The value must not be
                // null, because Functions is read from it. GetDefaultView returns one shared view
                // per collection, so this filter affects every binding to that collection's
                // default view.
                FilteredToolkitFunctions = CollectionViewSource.GetDefaultView(_toolkit.Functions);
                FilteredToolkitFunctions.Filter = ToolkitFunctionFilter;
                NotifyPropertyChanged(nameof(Toolkit));
            }
        }

        /// <summary>
        /// The view the function list binds to. Its Filter is ToolkitFunctionFilter, and the
        /// Toolkit setter replaces it whenever the toolkit changes.
        /// </summary>
        public ICollectionView FilteredToolkitFunctions
        {
            get
            {
                return _filteredToolkitFunctions;
            }
            set
            {
                _filteredToolkitFunctions = value;
                NotifyPropertyChanged(nameof(FilteredToolkitFunctions));
            }
        }
        public string FunctionFilterText
        {
            get 
            { 
                return _functionFilterText;
            }
            set 
            { 
                _functionFilterText = value;
                NotifyPropertyChanged(nameof(FunctionFilterText));
                // Refresh runs ToolkitFunctionFilter again on each function.
                // FilteredToolkitFunctions must exist before this setter is used; Initialize makes
                // sure of that by creating an empty view first.
                FilteredToolkitFunctions.Refresh();
            }
        }

        public CacheManager CacheManager
        {
            get
            {
                return _cacheManager;
            }
            set
            {
                _cacheManager = value;
                NotifyPropertyChanged(nameof(CacheManager));
            }
        }
        public Package CurrentPackage
        {
            get
            {
                return _currentPackage;
            }
            set
            {
                _currentPackage = value;
                // Assigning a package, or null, always returns the wizard to the first step. The
                // toolkit is swapped only for a non-null package, so clearing CurrentPackage
                // leaves the previous function list in place.
                CurrentStepIndex = 0;
                NotifyPropertyChanged(nameof(CurrentPackage));
                if(_currentPackage != null)
                    Toolkit = _currentPackage.Toolkit;
            }
        }
        public ObservableCollection<FileInfo> SelectedFiles
        {
            get
            {
                return _selectedFiles;
            }
            set
            {
                _selectedFiles = value;
                NotifyPropertyChanged(nameof(SelectedFiles));
            }
        }
        public ObservableCollection<FileInfo> SelectedSupportFiles
        {
            get
            {
                return _selectedSupportFiles;
            }
            set
            {
                _selectedSupportFiles = value;
                NotifyPropertyChanged(nameof(SelectedSupportFiles));
            }
        }
        public ObservableCollection<DirectoryInfo> SelectedDirectories
        {
            get
            {
                return _selectedDirectories;
            }
            set
            {
                _selectedDirectories = value;
                NotifyPropertyChanged(nameof(SelectedDirectories));
            }
        }
        public PSADTAppVariable SelectedCustomVariable
        {
            get
            {
                return _selectedCustomVariable;
            }
            set
            {
                _selectedCustomVariable = value;
                NotifyPropertyChanged(nameof(SelectedCustomVariable));
            }
        }

        public MSIFileInfo SelectedMSIFile
        {
            get
            {
                return _selectedMSIFile;
            }
            set
            {
                _selectedMSIFile = value;
                // Setting an MSI file copies its Manufacturer, ProductName and ProductVersion into
                // the application variables, overwriting what is there; null leaves them as they
                // are. If reading the properties fails, the exception leaves this setter after the
                // field is assigned but before change notification.
                PopulateMSIPropertiesToApplicationVariables(_selectedMSIFile);

                NotifyPropertyChanged(nameof(SelectedMSIFile));
            }
        }
        public PSADTFunction SelectedToolkitFunction
        {
            get
            {
                return _selectedToolkitFunction;
            }
            set
            {
                // True only when both the old and the new value are null, and then nothing is
                // notified or regenerated. Example: ResetFunctionBuilder setting null after a
                // function was chosen does notify. GenerateScriptCommand then returns at once
                // because the function is null, so ScriptCommandLine keeps its text.
                bool wasNullValued = _selectedToolkitFunction == null && value == null;
                _selectedToolkitFunction = value;

                if (SelectedToolkitFunctionParameters != null)
                {
                    // Blanks the values of the parameters currently listed, so a value typed for
                    // the previous function does not reach the command of the next one. The
                    // collection itself is replaced separately through
                    // SelectedToolkitFunctionParameters.
                    foreach(var functionParameter in SelectedToolkitFunctionParameters)
                    {
                        functionParameter.Value = "";
                    }
                }

                if (!wasNullValued)
                {
                    NotifyPropertyChanged(nameof(SelectedToolkitFunction));
                    GenerateScriptCommand();
                }
            }
        }
        public ObservableCollection<PSADTVariable> SelectedToolkitFunctionParameters
        {
            get
            {
                return _selectedToolkitFunctionParameters;
            }
            set
            {
                _selectedToolkitFunctionParameters = value;
                NotifyPropertyChanged(nameof(SelectedToolkitFunctionParameters));
                // Regenerates the command line for the new parameter list. With no selected
                // function it returns without changing ScriptCommandLine.
                GenerateScriptCommand();
            }
        }
        /// <summary>
        /// The parameter the value browser writes into. It must be set before any non-null
        /// value-browser selection or browse, because each of those assigns its Value.
        /// </summary>
        public PSADTVariable CurEditingSelectedToolkitFunctionParameter
        {
            get
            {
                return _curEditingSelectedToolkitFunctionParameter;
            }
            set
            {
                _curEditingSelectedToolkitFunctionParameter = value;
                NotifyPropertyChanged(nameof(CurEditingSelectedToolkitFunctionParameter));
            }
        }

        public DirectoryInfo SelectedValueBrowserDirectoriesDirectory
        {
            get
            {
                return _selectedValueBrowserDirectoriesDirectory;
            }
            set
            {
                _selectedValueBrowserDirectoriesDirectory = value;
                NotifyPropertyChanged(nameof(SelectedValueBrowserDirectoriesDirectory));
                // The five value-browser selections exclude each other: choosing one clears the
                // other four by assigning null. The null path skips this block, so the setters do
                // not call each other in a loop. Example: a directory named Setup produces
                // "$dirFiles\Setup".
                if (value != null)
                {
                    SelectedValueBrowserFilesFile = null;
                    SelectedValueBrowserSupportFilesFile = null;
                    SelectedValueBrowserEnvironmentVariable = null;
                    SelectedValueBrowserScriptDirectoryVariable = null;
                    SelectedValueBrowserValue = $"$dirFiles\\{_selectedValueBrowserDirectoriesDirectory.Name}";
                    CurEditingSelectedToolkitFunctionParameter.Value = SelectedValueBrowserValue;
                }
            }
        }
        public FileInfo SelectedValueBrowserFilesFile
        {
            get
            {
                return _selectedValueBrowserFilesFile;
            }
            set
            {
                _selectedValueBrowserFilesFile = value;
                NotifyPropertyChanged(nameof(SelectedValueBrowserFilesFile));
                if (value != null)
                {
                    SelectedValueBrowserDirectoriesDirectory = null;
                    SelectedValueBrowserSupportFilesFile = null;
                    SelectedValueBrowserEnvironmentVariable = null;
                    SelectedValueBrowserScriptDirectoryVariable = null;
                    // Files from the package's Files list are referenced as $dirFiles plus the
                    // bare file name, e.g. "setup.msi" becomes "$dirFiles\setup.msi". The folder
                    // path of the source file is not included.
                    SelectedValueBrowserValue = $"$dirFiles\\{_selectedValueBrowserFilesFile.Name}";
                    CurEditingSelectedToolkitFunctionParameter.Value = SelectedValueBrowserValue;
                }
            }
        }
        public FileInfo SelectedValueBrowserSupportFilesFile
        {
            get
            {
                return _selectedValueBrowserSupportFilesFile;
            }
            set
            {
                _selectedValueBrowserSupportFilesFile = value;
                NotifyPropertyChanged(nameof(SelectedValueBrowserSupportFilesFile));
                if (value != null)
                {
                    SelectedValueBrowserDirectoriesDirectory = null;
                    SelectedValueBrowserFilesFile = null;
                    SelectedValueBrowserEnvironmentVariable = null;
                    SelectedValueBrowserScriptDirectoryVariable = null;
                    // Support files use $dirSupportFiles instead, e.g. "cfg.ini" becomes
                    // "$dirSupportFiles\cfg.ini".
                    SelectedValueBrowserValue = $"$dirSupportFiles\\{_selectedValueBrowserSupportFilesFile.Name}";
                    CurEditingSelectedToolkitFunctionParameter.Value = SelectedValueBrowserValue;
                }
            }
        }
        public PSADTVariable SelectedValueBrowserScriptDirectoryVariable
        {
            get
            {
                return _selectedValueBrowserScriptDirectoryVariable;
            }
            set
            {
                _selectedValueBrowserScriptDirectoryVariable = value;
                NotifyPropertyChanged(nameof(SelectedValueBrowserScriptDirectoryVariable));
                if (value != null)
                {
                    SelectedValueBrowserDirectoriesDirectory = null;
                    SelectedValueBrowserFilesFile = null;
                    SelectedValueBrowserEnvironmentVariable = null;
                    SelectedValueBrowserSupportFilesFile = null;
                    // Toolkit variables are inserted by their FullName, not as a path.
                    SelectedValueBrowserValue = _selectedValueBrowserScriptDirectoryVariable.FullName;
                    CurEditingSelectedToolkitFunctionParameter.Value = SelectedValueBrowserValue;
                }
            }
        }
        public PSADTVariable SelectedValueBrowserEnvironmentVariable
        {
            get
            {
                return _selectedValueBrowserEnvironmentVariable;
            }
            set
            {
                _selectedValueBrowserEnvironmentVariable = value;
                NotifyPropertyChanged(nameof(SelectedValueBrowserEnvironmentVariable));
                if (value != null)
                {
                    SelectedValueBrowserDirectoriesDirectory = null;
                    SelectedValueBrowserFilesFile = null;
                    SelectedValueBrowserSupportFilesFile = null;
                    SelectedValueBrowserScriptDirectoryVariable = null;
                    SelectedValueBrowserValue = _selectedValueBrowserEnvironmentVariable.FullName;
                    CurEditingSelectedToolkitFunctionParameter.Value = SelectedValueBrowserValue;
                }
            }
        }
        public int CurrentValueBrowserTabIndex
        {
            get
            {
                return _currentValueBrowserTabIndex;
            }
            set
            {
                _currentValueBrowserTabIndex = value;
                NotifyPropertyChanged(nameof(CurrentValueBrowserTabIndex));
            }
        }
        /// <summary>
        /// Holds the text last produced by a value-browser selection or browse dialog. Every
        /// producer also copies it into the edited parameter's Value.
        /// </summary>
        public string SelectedValueBrowserValue
        {
            get
            {
                return _selectedValueBrowserValue;
            }
            set
            {
                _selectedValueBrowserValue = value;
                NotifyPropertyChanged(nameof(SelectedValueBrowserValue));
            }
        }
        public PSADTFunction FunctionOfPopup
        {
            get { return _functionOfPopup; }
            set
            {
                _functionOfPopup = value;
                NotifyPropertyChanged(nameof(FunctionOfPopup));
            }
        }
        public bool IsFunctionDescriptionPopupOpen
        {
            get 
            {
                return _isFunctionDescriptionPopupOpen; 
            }
            set
            {
                _isFunctionDescriptionPopupOpen = value;
                NotifyPropertyChanged(nameof(IsFunctionDescriptionPopupOpen));
            }
        }
        public PSADTAppVariable NewCustomVariable
        {
            get
            {
                return _newCustomVariable;
            }
            set
            {
                _newCustomVariable = value;
                NotifyPropertyChanged(nameof(NewCustomVariable));
            }
        }
        /// <summary>
        /// Text the builder produced, or that the user picked from the history or examples. The add
        /// and copy commands are enabled only while it is not the empty string.
        /// </summary>
        public string ScriptCommandLine
        {
            get
            {
                return _scriptCommandLine;
            }
            set
            {
                _scriptCommandLine = value;
                NotifyPropertyChanged(nameof(ScriptCommandLine));
            }
        }
        /// <summary>
        /// Newest command first. It is loaded from the cache in Initialize and written back in
        /// SaveCache.
        /// </summary>
        public ObservableCollection<string> ScriptCommandHistory
        {
            get
            {
                return _scriptCommandHistory;
            }
            set
            {
                _scriptCommandHistory = value;
                NotifyPropertyChanged(nameof(ScriptCommandHistory));
            }
        }
        public int CurrentFunctionBuilderStep
        {
            get
            {
                return _currentFunctionBuilderStep;
            }
            set
            {
                _currentFunctionBuilderStep = value;
                NotifyPropertyChanged(nameof(CurrentFunctionBuilderStep));
            }
        }
        public int DeploymentInstallationScriptCodeIndex
        {
            get
            {
                return _deploymentInstallationScriptCodeIndex;
            }
            set
            {
                _deploymentInstallationScriptCodeIndex = value;
                NotifyPropertyChanged(nameof(DeploymentInstallationScriptCodeIndex));
            }
        }
        public int DeploymentUninstallationScriptCodeIndex
        {
            get
            {
                return _deploymentUninstallationScriptCodeIndex;
            }
            set
            {
                _deploymentUninstallationScriptCodeIndex = value;
                NotifyPropertyChanged(nameof(DeploymentUninstallationScriptCodeIndex));
            }
        }

        /// <summary>
        /// Null until an install test starts. Initialize clears it when another package opens.
        /// </summary>
        public TestRun InstallationTestrun
        {
            get
            {
                return _installationTestrun;
            }
            set
            {
                _installationTestrun = value;
                NotifyPropertyChanged(nameof(InstallationTestrun));
            }
        }
        public TestRun UninstallationTestrun
        {
            get
            {
                return _uninstallationTestrun;
            }
            set
            {
                _uninstallationTestrun = value;
                NotifyPropertyChanged(nameof(UninstallationTestrun));
            }
        }
        public bool UseDeployApplicationExe
        {
            get
            {
                return _useDeployApplicationExe;
            }
            set
            {
                _useDeployApplicationExe = value;
                NotifyPropertyChanged(nameof(UseDeployApplicationExe));
            }
        }
        #endregion

        public ICommand PreviousStepCommand { get; set; }
        public ICommand NextStepCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand TestInstallPackageCommand { get; set; }
        public ICommand TestUninstallPackageCommand { get; set; }
        public ICommand AddFilesCommand { get; set; }
        public ICommand AddSupportFilesCommand { get; set; }
        public ICommand AddSupportFilesFromDirectoryCommand { get; set; }
        public ICommand AddDirectoryCommand { get; set; }
        public ICommand RemoveFileOrDirectoryCommand { get; set; }
        public ICommand RemoveSupportFileCommand { get; set; }
        public ICommand RemoveDirectoriesCommand { get; set; }
        public ICommand AddScriptCommandLine { get; set; }
        public ICommand CopyScriptCommandLine { get; set; }
        public ICommand ChooseExampleCommand { get; set; }
        public ICommand ChooseScriptCommandHistoryCommand { get; set; }
        public ICommand PopulateMSIPropertiesToAppVarsCommand { get; set; }
        public ICommand UnselectAppVarMSICommand { get; set; }
        public ICommand AddCustomVariableCommand { get; set; }
        public ICommand RemoveCustomVariableCommand { get; set; }
        public ICommand ScriptCodeChangedCommand { get; set; }
        public ICommand ShowFunctionDescriptionPopupCommand { get; set; }
        public ICommand CloseFunctionDescriptionPopupCommand { get; set; }
        public ICommand ShowFunctionBuilderStepCommand { get; set; }
        public ICommand ShowInstallPhaseCommand { get; set; }
        public ICommand ShowUninstallPhaseCommand { get; set; }
        public ICommand GenerateScriptCommandLineCommand { get; set; }
        public ICommand GeneratePackageNameCommand { get; set; }
        public ICommand BrowseValueBrowserFilePathCommand { get; set; }
        public ICommand BrowseValueBrowserDirectoryPathCommand { get; set; }
        public ICommand GetGuidCommand { get; set; }


        /// <summary>
        /// Registers with the parent before Initialize. Initialize can run before InitCommands only
        /// because its CurrentStepIndex = 0 matches the field's starting 0, so no command is
        /// executed. InitCommunication comes last, so the message handlers find state and commands
        /// already in place.
        /// </summary>
        public PackageWizardViewModel(BaseParentViewModel parentViewModel, IPackageLibraryManager packageLibraryManager, IPackageRepository packageRepository) : base(parentViewModel) 
        {
            _packageRepository = packageRepository;
            _packageLibraryManager = packageLibraryManager;
            parentViewModel.AddChildViewModel(this);
            Initialize();
            InitCommands();
            InitCommunication();
        }

        private void InitCommunication()
        {
            // When a new package arrives while another is open, the user is asked to save the open
            // one. Saving needs a valid package and a successful save; if either fails, the
            // handler returns and the incoming package is not opened. Choosing Cancel reloads the
            // open package from the repository, which drops its unsaved edits.
            Communicator.Register(new ViewModelMessage(ViewModelMessages.AddPackage), async packageObj =>
            {
                if (CurrentPackage != null)
                {
                    var settings = new MetroDialogSettings() { AffirmativeButtonText = "Save", NegativeButtonText = "Cancel" };
                    var result = await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "", "Do you want to save the current Package ?", MessageDialogStyle.AffirmativeAndNegative, settings);

                    if (result == MessageDialogResult.Affirmative)
                    {
                        if (!Validate())
                        {
                            await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "", "The current Package is not valid ! It can't be saved until it is valid.");
                            return;
                        }
                        // A failed save keeps the user on the current package.
                        var success = await SavePackage();
                        if (!success) return;
                        CurrentPackage = null;
                    }
                    else
                    {
                        await ReloadPackage();
                    }
                }

                // Initialize resets the builder, history and test runs and reads the cache again
                // before the new package is assigned. IsEditingPackage false marks the package as
                // new: SaveCache will then record its vendor, name and author, and
                // CheckUniquenessOfPackageName treats any existing folder with its name as taken.
                Initialize();
                IsEditingPackage = false;
                CurrentPackage = packageObj as Package;
            });

            // Same save-or-discard prompt as for AddPackage, after which the package is opened in
            // edit mode.
            Communicator.Register(new ViewModelMessage(ViewModelMessages.EditPackage), async packageObj =>
            {
                if (CurrentPackage != null)
                {
                    var settings = new MetroDialogSettings() { AffirmativeButtonText = "Save", NegativeButtonText = "Cancel" };
                    var result = await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "", "Do you want to save the current Package ?", MessageDialogStyle.AffirmativeAndNegative, settings);

                    if (result == MessageDialogResult.Affirmative)
                    {
                        if (!Validate())
                        {
                            await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "", "The current Package is not valid ! It can't be saved until it is valid.");
                            return;
                        }
                        var success = await SavePackage();
                        if (!success) return;
                        CurrentPackage = null;
                    }
                    else
                    {
                        await ReloadPackage();
                    }
                }

                Initialize();
                IsEditingPackage = true;
                Package packageToEdit = packageObj as Package;
                // Each time a package is opened for editing, its revision number goes up by one
                // before the wizard shows it, e.g. 3 becomes 4. packageObj must be a Package; any
                // other object gives null here and a NullReferenceException.
                packageToEdit.DeploymentScript.AppRevisionNumber += 1;
                CurrentPackage = packageToEdit;
            });
        }

        private void Initialize()
        {
            // AllSteps is assigned first because the CurrentStepIndex setter reads it through
            // CheckIfCurrentStepIs.
            AllSteps = new List<string> { "Package", "Application variables", "Installation", "Uninstallation", "Completion" };
            CurrentStepIndex = 0;
            CurrentStepName = AllSteps[CurrentStepIndex];
            ScriptCommandLine = "";
            ScriptCommandHistory = new ObservableCollection<string>();
            SelectedToolkitFunction = null;
            SelectedToolkitFunctionParameters = new ObservableCollection<PSADTVariable>();
            InstallationTestrun = null;
            UninstallationTestrun = null;
            DeploymentInstallationScriptCodeIndex = 0;
            DeploymentUninstallationScriptCodeIndex = 0;
            NewCustomVariable = new PSADTAppVariable("", "");
            // An empty view is installed before FunctionFilterText is set, because that setter
            // calls Refresh on FilteredToolkitFunctions. The Toolkit setter later replaces this
            // view with the package's functions.
            FilteredToolkitFunctions = CollectionViewSource.GetDefaultView(new ObservableCollection<PSADTFunction>());
            FunctionFilterText = "";
            FilteredToolkitFunctions.Filter = ToolkitFunctionFilter;
            // A new CacheManager over Settings\Cache.xml in the application data folder is created
            // on every Initialize. This way history written by SaveCache is read again when the
            // next package opens.
            CacheManager = new CacheManager(Path.Combine(App.GetAppDataFolderPath(), @"Settings\Cache.xml"));
            List<string> scriptCommandHistoryList = CacheManager["ScriptCommandHistory", "Command", true];
            // Each cached command is inserted at index 0, so the entry returned last ends up at
            // the top of the history.
            foreach (string scriptCommand in scriptCommandHistoryList) ScriptCommandHistory.Insert(0, scriptCommand);
        }

        private void InitCommands()
        {
            // Previous and Next take a parameter: null or true moves the index, while false runs
            // only the handler's step work, and the CurrentStepIndex setter passes false. The
            // CanExecute bounds disable the buttons at the first and the last step.
            PreviousStepCommand = new DelegateCommand(param => OnPreviousStepCommand(param), param => CanExecutePreviousStepCommand());
            NextStepCommand = new DelegateCommand(param => OnNextStepCommand(param), param => CanExecuteNextStepCommand());
            CancelCommand = new DelegateCommand(_ => OnCancelCommand(), _ => CanExecuteCancelCommand());
            SaveCommand = new DelegateCommand(_ => OnSaveCommand(), _ => CanExecuteSaveCommand());
            TestInstallPackageCommand = new DelegateCommand(_ => OnTestInstallPackageCommand(), _ => CanExecuteTestInstallPackageCommand());
            TestUninstallPackageCommand = new DelegateCommand(_ => OnTestUninstallPackageCommand(), _ => CanExecuteTestUninstallPackageCommand());
            AddFilesCommand = new DelegateCommand(_ => OnAddFilesCommand());
            AddSupportFilesFromDirectoryCommand = new DelegateCommand(_ => OnAddSupportFilesFromDirectoryCommand());
            AddDirectoryCommand = new DelegateCommand(_ => OnAddDirectoryCommand());
            RemoveFileOrDirectoryCommand = new DelegateCommand(_ => OnRemoveFileOrDirectoryCommand(), _ => CanExecuteRemoveFileOrDirectoryCommand());
            AddSupportFilesCommand = new DelegateCommand(_ => OnAddSupportFilesCommand());
            RemoveSupportFileCommand = new DelegateCommand(_ => OnRemoveSupportFileCommand(), _ => CanExecuteRemoveSupportFileCommand());
            RemoveDirectoriesCommand = new DelegateCommand(_ => OnRemoveDirectoriesCommand(), _ => OnCanExecuteRemoveDirectoriesCommand());
            AddScriptCommandLine = new DelegateCommand(_ => OnAddScriptCommandLineCommand(), _ => CanExecuteAddScriptCommandLineCommand());
            CopyScriptCommandLine = new DelegateCommand(_ => OnCopyScriptCommandLineCommand(), _ => CanExecuteCopyScriptCommandLineCommand());
            ChooseExampleCommand = new DelegateCommand(param => OnChooseExampleCommand(param));
            ChooseScriptCommandHistoryCommand = new DelegateCommand(param => OnChooseScriptCommandHistoryCommand(param));
            PopulateMSIPropertiesToAppVarsCommand = new DelegateCommand(_ => OnPopulateMSIPropertiesToAppVarsCommand());
            UnselectAppVarMSICommand = new DelegateCommand(_ => OnUnselectAppVarMSICommand());
            AddCustomVariableCommand = new DelegateCommand(_ => OnAddCustomVariableCommand(), _ => CanExecuteAddCustomVariableCommand());
            RemoveCustomVariableCommand = new DelegateCommand(_ => OnRemoveCustomVariableCommand(), _ => CanExecuteRemoveCustomVariableCommand());
            ScriptCodeChangedCommand = new DelegateCommand(_ => OnScriptCodeChangedCommand());
            ShowFunctionDescriptionPopupCommand = new DelegateCommand(param => OnShowFunctionDescriptionPopupCommand(param));
            CloseFunctionDescriptionPopupCommand = new DelegateCommand(_ => OnCloseFunctionDescriptionPopupCommand());
            ShowFunctionBuilderStepCommand = new DelegateCommand(param => OnShowFunctionBuilderStepCommand(param));
            ShowInstallPhaseCommand = new DelegateCommand(param => OnShowInstallPhaseCommand(param));
            ShowUninstallPhaseCommand = new DelegateCommand(param => OnShowUninstallPhaseCommand(param));
            GenerateScriptCommandLineCommand = new DelegateCommand(param => OnGenerateScriptCommandLineCommand());
            GeneratePackageNameCommand = new DelegateCommand(param => OnGeneratePackageNameCommand(param));
            BrowseValueBrowserFilePathCommand = new DelegateCommand(param => OnBrowseValueBrowserFilePathCommand(param));
            BrowseValueBrowserDirectoryPathCommand = new DelegateCommand(param => OnBrowseValueBrowserDirectoryPathCommand(param));
            GetGuidCommand = new DelegateCommand(param => OnGetGuidCommand());
        }

        /// <summary>
        /// CurrentStepIndex must lie within AllSteps; any other index makes the list lookup throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool CheckIfCurrentStepIs(string step)
        {
            var curStepText = AllSteps[CurrentStepIndex];
            return curStepText == step;
        }
        /// <summary>
        /// Linear search by exact, case-sensitive name. Returns the first match, or -1 when the
        /// name is not a step.
        /// </summary>
        public int GetStepIndex(string stepName)
        {
            var index = -1;
            for (var i=0; i< AllSteps.Count;i++)
            {
                var step = AllSteps[i];
                if (step == stepName)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// stepName must be one of AllSteps; -1 would be stored and then used as a list index
        /// inside the setter. The move goes through the CurrentStepIndex setter, so jumping forward
        /// first runs the Next handler for the current step.
        /// </summary>
        public void GoToStep(string stepName)
        {
            var index = GetStepIndex(stepName);
            CurrentStepIndex = index;
        }


        /// <summary>
        /// Builds the function name followed by one fragment per parameter, in list order, each
        /// starting with a space. Types are tested in this order: exact "switch", then any type
        /// containing lowercase "bool", then the listed numeric names (case-insensitive), then
        /// types starting with "string" (case-insensitive). Example: Execute-MSI with Action
        /// (String) set to "Install" and switch PassThru left empty gives Execute-MSI  -Action
        /// "Install" -PassThru  with a doubled space after the name.
        /// </summary>
        private void GenerateScriptCommand()
        {
            if (SelectedToolkitFunction == null) return;
            var functionName = SelectedToolkitFunction.Name;
            var parametersStr = "";
            foreach(var param in SelectedToolkitFunctionParameters)
            {
                var parameterText = "";
                var isNumericDataType = param.DataType.ToLower() == "integer" ||
                                        param.DataType.ToLower() == "decimal" ||
                                        param.DataType.ToLower() == "int" ||
                                        param.DataType.ToLower() == "int16" ||
                                        param.DataType.ToLower() == "int32" ||
                                        param.DataType.ToLower() == "int64" ||
                                        param.DataType.ToLower() == "long" ||
                                        param.DataType.ToLower() == "short";
                var isStringDataType = param.DataType.ToLower().StartsWith("string");
                var isBooleanDataType = param.DataType.Contains("bool");
                var isSwitchDataType = param.DataType == "switch";

                if (isSwitchDataType)
                {
                    // A switch is written as a bare flag only when its value is empty or "$true"
                    // in any letter case. Any other value, "$false" included, leaves the switch
                    // out, and the value must not be null because ToLower is called on it.
                    if (param.Value.ToLower() == "$true" || param.Value.ToLower() == string.Empty)
                    {
                        parameterText = $" -{param.Name} ";
                    }
                }
                else if (isBooleanDataType)
                {
                    // Booleans and numbers are written unquoted, exactly as typed, followed by a
                    // space, e.g. -Wait $true.
                    parameterText = $" -{param.Name} {param.Value} ";
                }
                else if (isNumericDataType)
                {
                    parameterText = $" -{param.Name} {param.Value} ";
                }
                else if (isStringDataType)
                {
                    // String values are wrapped in double quotes as typed. Quotes inside the value
                    // are not escaped, and unlike the branches above no trailing space is added.
                    parameterText = $" -{param.Name} \"{param.Value}\"";
                }
                else parameterText = $" -{param.Name} {param.Value}";
                parametersStr += parameterText;
            }

            ScriptCommandLine = functionName + " " + parametersStr;
        }

        private void OnGeneratePackageNameCommand(object strObj)
        {
            // Ignored while saving, so the name cannot change during SavePackage.
            if (IsSaving) return;
            GeneratePackageName();
        }

        /// <summary>
        /// Builds Type_Vendor_Name_Version_OS_Arch_Lang from the deployment script. Spaces are
        /// removed from vendor, name and version, dots are also removed from version, and each
        /// empty field becomes a bracketed placeholder such as [AppVendor]. Arch and language are
        /// used as they are. Example: Application, "Demo Soft", "Demo App", "1.2.3", Windows 10,
        /// x64, EN gives APP_DemoSoft_DemoApp_123_W10_x64_EN.
        /// </summary>
        public void GeneratePackageName()
        {
            if (CurrentPackage == null) return;
            var packageName = $"{_allAvailablePackageTypeEntries[CurrentPackage.PackageType]}_{(CurrentPackage.DeploymentScript.AppVendor.Value == "" ? "[AppVendor]" : CurrentPackage.DeploymentScript.AppVendor.Value.Replace(" ", ""))}_{(CurrentPackage.DeploymentScript.AppName.Value == "" ? "[AppName]" : CurrentPackage.DeploymentScript.AppName.Value.Replace(" ", ""))}_{(CurrentPackage.DeploymentScript.AppVersion.Value == "" ? "[AppVersion]" : CurrentPackage.DeploymentScript.AppVersion.Value.Replace(".", "").Replace(" ", ""))}_{_allAvailableOSEntries[CurrentPackage.DeploymentScript.AppTargetOS.Value]}_{(CurrentPackage.DeploymentScript.AppArch.Value == "" ? "[Platform]" : CurrentPackage.DeploymentScript.AppArch.Value)}_{(CurrentPackage.DeploymentScript.AppLang.Value == "" ? "[Lang]" : CurrentPackage.DeploymentScript.AppLang.Value)}";
            CurrentPackage.PackageName = packageName;
            // The name is written to both the package and the script's PackageName variable, and
            // the package type is copied into the script as well.
            CurrentPackage.DeploymentScript.PackageName.Value = packageName;
            CurrentPackage.DeploymentScript.PackageType.Value = CurrentPackage.PackageType;
        }

        /// <summary>
        /// Case-insensitive substring match against the name, the short description or the full
        /// description. An empty filter lets every function through, and items that are not
        /// functions are always hidden.
        /// </summary>
        private bool ToolkitFunctionFilter(object functionObj)
        {
            var function = functionObj as PSADTFunction;
            if (function == null) return false;
            if (FunctionFilterText == "") return true;
            if (function.Name.ToLower().Contains(FunctionFilterText.ToLower())) return true;
            if (function.ShortDescription.ToLower().Contains(FunctionFilterText.ToLower())) return true;
            if (function.Description.ToLower().Contains(FunctionFilterText.ToLower())) return true;

            else return false;
        }

        /// <summary>
        /// Returns true only when both the library save and the cache save finish without an
        /// exception. Both run on thread-pool tasks. The container's Packages list is updated
        /// between them, after the first await, on the caller's context. IsSaving is cleared in
        /// finally, before any error dialog is shown.
        /// </summary>
        private async Task<bool> SavePackage()
        {

            Exception error = null;
            try
            {
                IsSaving = true;
                await Task.Factory.StartNew(() =>
                {
                    _packageLibraryManager.Save(CurrentPackage);
                });
                // The Contains check keeps a package that is already listed, such as one being
                // edited, from being added a second time.
                if (!CurrentPackage.Container.Packages.Contains(CurrentPackage)) CurrentPackage.Container.Packages.Add(CurrentPackage);
                await Task.Factory.StartNew(() => 
                {
                    SaveCache();
                });

            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                IsSaving = false;
            }


            if(error != null)
            {
                await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "Error", $"The Package {CurrentPackage.PackageName} hasn't been successfully saved!" + System.Environment.NewLine + "Error message: " + error.Message);
                // After a failed save, the partly written package folder is deleted so a broken
                // package is not left in the library. This uses the name that was being saved,
                // including any suffix; the package's own existing folder is kept, and so is the
                // container folder when no package name was given.
                var packagePath = Path.Combine(CurrentPackage.Container.Directory.FullName, CurrentPackage.PackageName);
                if (!string.IsNullOrWhiteSpace(CurrentPackage.PackageName) && System.IO.Directory.Exists(packagePath) && !string.Equals(packagePath, CurrentPackage.Identity.Path, StringComparison.OrdinalIgnoreCase))
                {
                    System.IO.Directory.Delete(packagePath, true);
                }
                return false;
            }
            return true;

        }

        /// <summary>
        /// Reloads the current package on a thread-pool task. Callers await it before changing
        /// CurrentPackage, so the reload acts on the package being dropped.
        /// </summary>
        private Task ReloadPackage()
        {
            return Task.Factory.StartNew(() =>
            {
                _packageRepository.Reload(CurrentPackage);
            });
        }

        private void SaveCache()
        {
            // Skipped for edited packages, so only newly created packages feed the cached vendor,
            // name and author. The stored command history is cleared and rewritten in the
            // collection's current order, newest first, before the cache file is saved.
            if (IsEditingPackage) return;
            CacheManager.AddCacheEntryValue("ApplicationVariables", "appVendor", CurrentPackage.DeploymentScript.AppVendor.Value);
            CacheManager.AddCacheEntryValue("ApplicationVariables", "appName", CurrentPackage.DeploymentScript.AppName.Value);
            CacheManager.AddCacheEntryValue("ApplicationVariables", "appScriptAuthor", CurrentPackage.DeploymentScript.AppScriptAuthor.Value);

            CacheManager.ClearByType("ScriptCommandHistory");
            foreach (var scriptCommand in ScriptCommandHistory) CacheManager.AddCacheEntryValue("ScriptCommandHistory", "Command", scriptCommand);
            CacheManager.Save();
        }
        private string GenerateLogFilePath(Package package, string deploymentType)
        {
            var logFilePath = "";

            var logPath = System.IO.Path.Combine(Environment.GetEnvironmentVariable("WinDir"), @"Logs\", "Software" + @"\");
            var logName = $"{package.DeploymentScript.AppVendor.Value}_{package.DeploymentScript.AppName.Value}_{ package.DeploymentScript.AppVersion.Value}_{package.DeploymentScript.AppArch.Value}_{package.DeploymentScript.AppLang.Value}_{package.DeploymentScript.AppRevision.Value}_PSAppDeployToolkit_{deploymentType}.log";
            logName = logName.Replace("_______", "_");
            logName = logName.Replace("______", "_");
            logName = logName.Replace("_____", "_");
            logName = logName.Replace("____", "_");
            logName = logName.Replace("___", "_");
            logName = logName.Replace("__", "_");

            logFilePath = System.IO.Path.Combine(logPath, logName);

            if (File.Exists(logFilePath)) return logFilePath;
            else
            {
                logFilePath = logFilePath.Replace("_" + deploymentType, "");
                if (File.Exists(logFilePath)) return logFilePath;
                else
                {
                    logFilePath = logFilePath.Replace(package.DeploymentScript.AppVendor.Value, package.DeploymentScript.AppVendor.Value + "__");
                    if (File.Exists(logFilePath)) return logFilePath;
                    else return logFilePath;

                }
            }
        }

        /// <summary>
        /// Appends a command as a new last line, indented like the existing last line. Splitting on
        /// CR and LF with empty entries removed means blank lines are skipped when that line is
        /// picked, and only leading tab characters count as indent. Example:
        /// "\tShow-InstallationWelcome" with no trailing newline, plus "Execute-MSI", gives that
        /// line, a NewLine, "\tExecute-MSI" and a NewLine. Empty code does not end with a newline
        /// either, so the result starts with one.
        /// </summary>
        private string AddScriptCommandLineToScriptCode(string scriptCommandLine, string scriptCode)
        {
            var scriptCodeWithAddedCommandLine = scriptCode;
            var tabsOfLastLine = "";
            var lines = scriptCode.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length != 0)
            {
                var lastLine = lines[lines.Length - 1];
                var charArray = lastLine.ToCharArray();
                foreach(var c in charArray)
                {
                    if (c == '\t') tabsOfLastLine += "\t";
                    else break;
                }
            }

            var addLine = !scriptCode.EndsWith(Environment.NewLine) ? Environment.NewLine : string.Empty;
            var lineToAdd = addLine + tabsOfLastLine + scriptCommandLine + System.Environment.NewLine;
            scriptCodeWithAddedCommandLine = scriptCode + lineToAdd;

            return scriptCodeWithAddedCommandLine;
        }

        /// <summary>
        /// Returns the builder to its first page with no function, a new empty parameter list and
        /// no value-browser choice. ScriptCommandLine is not cleared: setting the function to null
        /// makes GenerateScriptCommand return early, so a command picked from history survives the
        /// reset.
        /// </summary>
        private void ResetFunctionBuilder()
        {
            SelectedToolkitFunction = null;
            SelectedToolkitFunctionParameters = new ObservableCollection<PSADTVariable>();
            CurrentFunctionBuilderStep = 0;
            SelectedValueBrowserValue = "";
            SelectedValueBrowserFilesFile = null;
            SelectedValueBrowserSupportFilesFile = null;
            SelectedValueBrowserScriptDirectoryVariable = null;
            SelectedValueBrowserEnvironmentVariable = null;
            CurrentValueBrowserTabIndex = 0;
        }


        /// <summary>
        /// Rewrites the start of a path as a toolkit environment variable. Among the process
        /// environment variables, the one whose value is the longest case-sensitive prefix of the
        /// path wins, and ties keep the first one enumerated. Its name is mapped to toolkit naming
        /// (ProgramW6432 to ProgramFiles, ProgramFiles(x86) to ProgramFilesX86). It is then
        /// compared case-insensitively with each toolkit variable's Name with "env" removed.
        /// Example: with ProgramFiles set to C:\Program Files, that prefix of C:\Program
        /// Files\App\a.exe is replaced by envProgramFiles' FullName.
        /// </summary>
        private string InsertEnvironmentVariableInPath(string path)
        {
            string resultPath = path;
            // The starting entry has an empty value of length 0, so any matching variable with a
            // non-empty value replaces it. An empty Key afterwards means nothing matched, and the
            // path is returned unchanged.
            var longestMatchingEntry = new System.Collections.DictionaryEntry("", "");
            var curEnvEntryList = new Dictionary<string, string>();
            var toolkitEnvEntryList = new Dictionary<string, string>();
            var dicEntries = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);
            foreach (System.Collections.DictionaryEntry entry in dicEntries)
            {
                curEnvEntryList.Add(entry.Key.ToString().ToLower(), entry.Value.ToString());
                if (path.StartsWith(entry.Value.ToString()))
                {
                    toolkitEnvEntryList.Add(entry.Key.ToString(), entry.Value.ToString());
                    if (entry.Value.ToString().Length > longestMatchingEntry.Value.ToString().Length)
                    {
                        longestMatchingEntry = entry;
                    }
                }
            }

            if (longestMatchingEntry.Key.ToString() != "")
            {
                var tkEnvName = longestMatchingEntry.Key.ToString();
                if (tkEnvName.Contains("W6432"))
                {
                    tkEnvName = tkEnvName.Replace("W6432", "Files");
                }
                if (tkEnvName.Contains("(x86)"))
                {
                    tkEnvName = tkEnvName.Replace("(x86)", "X86");
                }
                foreach (var tkEntry in Toolkit.EnvironmentVariables)
                {
                    if (tkEntry.Name.Replace("env", "").ToLower() == tkEnvName.ToLower())
                    {
                        resultPath = path.Replace(longestMatchingEntry.Value.ToString(), tkEntry.FullName);
                    }
                }
            }
            return resultPath;
        }


        /// <summary>
        /// Copies three MSI properties into vendor, name and version; null does nothing. Any
        /// failure is replaced by a generic exception with a fixed message, so the caller does not
        /// see the original error text.
        /// </summary>
        private void PopulateMSIPropertiesToApplicationVariables(MSIFileInfo msiFile)
        {
            try
            {
                if (msiFile != null)
                {
                    CurrentPackage.DeploymentScript.AppVendor.Value = msiFile.Properties["Manufacturer"];
                    CurrentPackage.DeploymentScript.AppName.Value = msiFile.Properties["ProductName"];
                    CurrentPackage.DeploymentScript.AppVersion.Value = msiFile.Properties["ProductVersion"];
                }
            }
            catch (Exception)
            {
                throw new Exception("The .msi could not get read properly!");
            }
        }
        /// <summary>
        /// Callers pass a newly built MSIFileInfo for a removed file. Both the match against the
        /// selection and Remove therefore depend on MSIFileInfo's Equals, not on object identity.
        /// When the selected MSI is removed, the first remaining one is selected, which copies its
        /// properties into vendor, name and version; if none are left, those three are cleared.
        /// </summary>
        private void RemoveMSIFile(MSIFileInfo msiFile)
        {
            if (SelectedMSIFile != null && msiFile.Equals(SelectedMSIFile))
            {

                CurrentPackage.MSIFiles.Remove(msiFile);
                if (CurrentPackage.MSIFiles.Count > 0)
                {
                    SelectedMSIFile = CurrentPackage.MSIFiles[0];
                }
                else
                {
                    CurrentPackage.DeploymentScript.AppVendor.Value = "";
                    CurrentPackage.DeploymentScript.AppName.Value = "";
                    CurrentPackage.DeploymentScript.AppVersion.Value = "";
                }

            }
            else
            {
                CurrentPackage.MSIFiles.Remove(msiFile);
            }
        }

        #region OnCommandExecute methods
        private bool CanExecuteSaveCommand()
        {
            return true;
        }

        /// <summary>
        /// Validates all application variables. On errors the wizard jumps to the Application
        /// variables step, validates once more there and returns false, so callers stop.
        /// </summary>
        private bool Validate()
        {
            CurrentPackage.DeploymentScript.Validate();
            if (CurrentPackage.DeploymentScript.HasErrors)
            {
                GoToStep("Application variables");
                CurrentPackage.DeploymentScript.Validate();
                return false;
            }
            return true;
        }
        private async void OnSaveCommand()
        {
            if (IsSaving) return;
            // The order is validation, then the uniqueness check with its optional suffix, then a
            // script-code refresh and finally the save. On success EditingPackageSaved carries the
            // package before the wizard is cleared; on failure the package stays open.
            if (!Validate()) return;
            // On a name collision a timestamp suffix is set before asking, so the dialog shows the
            // final name.
            if (!CheckUniquenessOfPackageName())
            {
                var normalPackageName = CurrentPackage.PackageName;
                // The suffix is "-" plus local time down to the second: 14 digits in
                // yyyyMMddHHmmss order.
                CurrentPackage.NameSuffix = "-" + DateTime.Now.ToString("yyyyMMddHHmmss");

                var result = await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "", $"A package with the generated Name {normalPackageName} already exists in the package folder. \n\nDo you want to save this package with the following name?\n\n" + CurrentPackage.PackageName, MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings() { AffirmativeButtonText = "Save", NegativeButtonText = "Cancel" });
                if (result == MessageDialogResult.Negative)
                {
                    // Declining removes the suffix and leaves the package open and unsaved.
                    CurrentPackage.NameSuffix = "";
                    return;
                }

            }
            CurrentPackage.DeploymentScript.RefreshScriptCode();
            var success = await SavePackage();
            if (success)
            {
                Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.EditingPackageSaved), CurrentPackage);
                CurrentPackage = null;
            }
        }

        /// <summary>
        /// For a new package, any existing folder with the target name is a collision. For an
        /// edited package, the folder counts only when it is not the package's own directory, so
        /// saving under an unchanged name passes. An empty name is always treated as unique, and
        /// the path check is an exact string comparison.
        /// </summary>
        private bool CheckUniquenessOfPackageName()
        {
            var unique = true;
            if (!IsEditingPackage)
            {
                if (!string.IsNullOrEmpty(CurrentPackage.PackageName) && Directory.Exists(Path.Combine(CurrentPackage.Container.Directory.FullName, CurrentPackage.PackageName)))
                {
                    unique = false;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(CurrentPackage.PackageName) && CurrentPackage.Directory.FullName != Path.Combine(CurrentPackage.Container.Directory.FullName, CurrentPackage.PackageName) 
                    && Directory.Exists(Path.Combine(CurrentPackage.Container.Directory.FullName, CurrentPackage.PackageName)))
                {
                    unique = false;
                }
            }

            return unique;
        }

        private bool CanExecuteTestInstallPackageCommand()
        {
            return true;
        }
        /// <summary>
        /// Validates, then runs the install test synchronously with the main window minimized.
        /// InstallationTestrun is assigned before Execute, so it is set even when the run throws.
        /// Errors appear in a message box, and because the catch handles them the window state is
        /// restored in every case. Success switches the installation view to index 3.
        /// </summary>
        private void OnTestInstallPackageCommand()
        {
            if (!Validate()) return;
            var installTestRun = new TestRun(CurrentPackage, "Install", new FilesystemPackageWriter());
            installTestRun.UseDeployApplicationExe = UseDeployApplicationExe;
            InstallationTestrun = installTestRun;
            var storedMainWinState = Application.Current.MainWindow.WindowState;
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            try
            {
                installTestRun.Execute();
                DeploymentInstallationScriptCodeIndex = 3;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            Application.Current.MainWindow.WindowState = storedMainWinState;
        }

        private bool CanExecuteTestUninstallPackageCommand()
        {
            return true;
        }
        /// <summary>
        /// Same flow as the install test, using "Uninstall" and the uninstallation index.
        /// </summary>
        private void OnTestUninstallPackageCommand()
        {
            if (!Validate()) return;
            var uninstallTestRun = new TestRun(CurrentPackage, "Uninstall", new FilesystemPackageWriter());
            uninstallTestRun.UseDeployApplicationExe = UseDeployApplicationExe;
            UninstallationTestrun = uninstallTestRun;
            var storedMainWinState = Application.Current.MainWindow.WindowState;
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            try
            {
                uninstallTestRun.Execute();
                DeploymentUninstallationScriptCodeIndex = 3;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            Application.Current.MainWindow.WindowState = storedMainWinState;
        }

        private bool CanExecuteCancelCommand()
        {
            return true;
        }
        /// <summary>
        /// Reloading first drops unsaved edits; it is awaited so the reload acts on the package
        /// still held. The notification then carries that package, and only after it is
        /// CurrentPackage cleared.
        /// </summary>
        private async void OnCancelCommand()
        {
            await ReloadPackage();
            CurrentStepIndex = 0;
            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.EditingPackageCanceled), CurrentPackage);
            CurrentPackage = null;
        }

        private bool CanExecutePreviousStepCommand()
        {
            return CurrentStepIndex > 0;
        }
        /// <summary>
        /// Only null or true moves back; the CurrentStepIndex setter passes false, which makes this
        /// a no-op. Example: from step 2 the button (null parameter) sets 1, and that assignment
        /// calls this method again with false.
        /// </summary>
        private void OnPreviousStepCommand(object doDecrement)
        {
            if ((doDecrement == null || (doDecrement is bool && (bool)doDecrement)) && CurrentStepIndex > 0) CurrentStepIndex--;
        }

        private bool CanExecuteNextStepCommand()
        {
            return CurrentStepIndex < AllSteps.Count - 1;
        }
        /// <summary>
        /// Leaving the Package step checks only the package Name and refreshes MSI detection.
        /// Leaving Application variables requires the whole deployment script to validate, and
        /// other steps move without checks. The index moves only when the parameter is null or true
        /// and a later step exists.
        /// </summary>
        private void OnNextStepCommand(object doIncrement)
        {
            var incrementFlag = doIncrement == null || (doIncrement is bool && (bool)doIncrement);
            if (CheckIfCurrentStepIs("Package"))
            {
                CurrentPackage.Validate("Name");
                if(CurrentPackage.HasErrors) return;
                var curEditingSelectedMsiFileInfo = SelectedMSIFile;
                // RefreshMSIFiles rebuilds the list from nothing, so the previous selection is
                // restored afterwards. Assigning it again also copies its properties into vendor,
                // name and version once more.
                RefreshMSIFiles();
                if (curEditingSelectedMsiFileInfo != null)
                    SelectedMSIFile = curEditingSelectedMsiFileInfo;
                // For a new package, the first MSI is picked only when nothing is selected and
                // vendor, name and version are all empty, so values already present are not
                // replaced by this choice. For an edited package, the MSI whose three properties
                // match the current values is selected; if several match, the last one wins.
                if (!IsEditingPackage && CurrentPackage.MSIFiles.Count > 0)
                {
                    if (CurrentPackage.DeploymentScript.AppVendor.Value == "" && CurrentPackage.DeploymentScript.AppName.Value == "" &&
                        CurrentPackage.DeploymentScript.AppVersion.Value == "" && SelectedMSIFile == null)
                    {
                        SelectedMSIFile = CurrentPackage.MSIFiles[0];
                    }
                }
                else if (IsEditingPackage && CurrentPackage.MSIFiles.Count > 0)
                {
                    foreach (MSIFileInfo msiFile in CurrentPackage.MSIFiles)
                    {
                        if (CurrentPackage.DeploymentScript.AppVendor.Value == msiFile.Properties["Manufacturer"] &&
                        CurrentPackage.DeploymentScript.AppName.Value == msiFile.Properties["ProductName"] &&
                        CurrentPackage.DeploymentScript.AppVersion.Value == msiFile.Properties["ProductVersion"])
                        {
                            SelectedMSIFile = msiFile;
                        }
                    }
                }

            }
            else if (CheckIfCurrentStepIs("Application variables"))
            {
                CurrentPackage.DeploymentScript.Validate();
                if (CurrentPackage.DeploymentScript.HasErrors)
                    return;
            }
            if (incrementFlag && CurrentStepIndex < AllSteps.Count - 1) CurrentStepIndex++;
        }

        /// <summary>
        /// Rebuilds MSIFiles from Files and then SupportFiles, matching the extension
        /// case-insensitively. Directories added to the package are not scanned.
        /// </summary>
        private void RefreshMSIFiles()
        {
            CurrentPackage.MSIFiles.Clear();
            foreach (var file in CurrentPackage.Files.Concat(CurrentPackage.SupportFiles))
            {
                if (file.Extension.ToLower() == ".msi")
                {
                    var msiFileInfo = new MSIFileInfo(file);
                    CurrentPackage.MSIFiles.Add(msiFileInfo);
                }
            }
        }

        /// <summary>
        /// Adds each file picked in a multi-select dialog. A cancelled or empty selection changes
        /// nothing.
        /// </summary>
        private void OnAddFilesCommand()
        {
            FileDialogViewModel dialogViewModel = new FileDialogViewModel();
            dialogViewModel.Extension = "*.*";
            dialogViewModel.Filter = "All files (*.*)|*.*";
            dialogViewModel.SelectFilesToOpenCommand.Execute(null);
            if (dialogViewModel.FileNames == null || dialogViewModel.FileNames.Length < 1)
                return;

            foreach (System.IO.FileInfo fileInfo in dialogViewModel.Files)
            {
                CurrentPackage.Files.Add(fileInfo);
            }
        }

        /// <summary>
        /// Adds only the files directly inside the chosen folder; its subfolders and their files
        /// are ignored.
        /// </summary>
        private void OnAddSupportFilesFromDirectoryCommand()
        {

            FileDialogViewModel dialogViewModel = new FileDialogViewModel();
            dialogViewModel.Extension = "*.*";
            dialogViewModel.SelectDirectoryToOpenCommand.Execute(null);
            if (dialogViewModel.Directory == null || dialogViewModel.DirectoryName == "")
                return;

            var files = dialogViewModel.Directory.GetFiles("*", SearchOption.TopDirectoryOnly);
            foreach(var file in files)
            {
                CurrentPackage.SupportFiles.Add(file);
            }
        }

        private void OnAddDirectoryCommand()
        {
            FileDialogViewModel dialogViewModel = new FileDialogViewModel();
            dialogViewModel.Extension = "*";
            dialogViewModel.SelectDirectoryToOpenCommand.Execute(null);
            if (dialogViewModel.Directory == null || dialogViewModel.DirectoryName == "")
                return;

            // The folder itself is added, not its contents.
            CurrentPackage.Directories.Add(dialogViewModel.Directory);
        }
        private bool CanExecuteRemoveFileOrDirectoryCommand()
        {
            return SelectedFiles != null && SelectedFiles.Count > 0;
        }
        /// <summary>
        /// Removes each selected file from Files. Selected .msi files are also taken out of
        /// MSIFiles through RemoveMSIFile, which may change the selected MSI and the application
        /// variables.
        /// </summary>
        private void OnRemoveFileOrDirectoryCommand()
        {
            foreach (FileInfo fileToRemove in SelectedFiles)
            {
                CurrentPackage.Files.Remove(fileToRemove);
                if (fileToRemove.Extension.ToLower() == ".msi")
                {
                    var msiFile = new MSIFileInfo(fileToRemove);
                    RemoveMSIFile(msiFile);
                }
            }
        }
        private void OnAddSupportFilesCommand()
        {
            FileDialogViewModel dialogViewModel = new FileDialogViewModel();
            dialogViewModel.Extension = "*.*";
            dialogViewModel.Filter = "All files (*.*)|*.*";
            dialogViewModel.SelectFilesToOpenCommand.Execute(null);
            if (dialogViewModel.FileNames == null || dialogViewModel.FileNames.Length < 1)
                return;

            foreach (System.IO.FileInfo fileInfo in dialogViewModel.Files)
            {
                CurrentPackage.SupportFiles.Add(fileInfo);
            }
        }
        private bool CanExecuteRemoveSupportFileCommand()
        {
            return SelectedSupportFiles != null && SelectedSupportFiles.Count > 0;
        }
        /// <summary>
        /// Same as for files, applied to the support files list.
        /// </summary>
        private void OnRemoveSupportFileCommand()
        {
            foreach (FileInfo fileToRemove in SelectedSupportFiles)
            {
                CurrentPackage.SupportFiles.Remove(fileToRemove);
                if (fileToRemove.Extension.ToLower() == ".msi")
                {
                    var msiFile = new MSIFileInfo(fileToRemove);
                    RemoveMSIFile(msiFile);
                }
            }
        }

        private bool OnCanExecuteRemoveDirectoriesCommand()
        {
            return SelectedDirectories != null && SelectedDirectories.Count > 0;
        }
        private void OnRemoveDirectoriesCommand()
        {
            foreach (DirectoryInfo dirToRemove in SelectedDirectories)
            {
                CurrentPackage.Directories.Remove(dirToRemove);
            }
        }

        private bool CanExecuteAddScriptCommandLineCommand()
        {
            return ScriptCommandLine != string.Empty;
        }
        /// <summary>
        /// The command line goes into the phase chosen by the current step's script code index: 0
        /// pre, 1 main, 2 post. Any other index, such as 3 after a test run, adds nothing. Steps
        /// other than Installation and Uninstallation add nothing either, but the history is still
        /// updated and the builder reset.
        /// </summary>
        private void OnAddScriptCommandLineCommand()
        {
            if (CheckIfCurrentStepIs("Installation"))
            {
                switch (DeploymentInstallationScriptCodeIndex)
                {
                    case 0:
                        CurrentPackage.DeploymentScript.PreInstallationScriptCode = AddScriptCommandLineToScriptCode(ScriptCommandLine, CurrentPackage.DeploymentScript.PreInstallationScriptCode);
                        break;
                    case 1:
                        CurrentPackage.DeploymentScript.InstallationScriptCode = AddScriptCommandLineToScriptCode(ScriptCommandLine, CurrentPackage.DeploymentScript.InstallationScriptCode);
                        break;
                    case 2:
                        CurrentPackage.DeploymentScript.PostInstallationScriptCode = AddScriptCommandLineToScriptCode(ScriptCommandLine, CurrentPackage.DeploymentScript.PostInstallationScriptCode);
                        break;
                    default:
                        break;
                }
            }
            else if(CheckIfCurrentStepIs("Uninstallation"))
            {
                switch (DeploymentUninstallationScriptCodeIndex)
                {
                    case 0:
                        CurrentPackage.DeploymentScript.PreUninstallationScriptCode = AddScriptCommandLineToScriptCode(ScriptCommandLine, CurrentPackage.DeploymentScript.PreUninstallationScriptCode);
                        break;
                    case 1:
                        CurrentPackage.DeploymentScript.UninstallationScriptCode = AddScriptCommandLineToScriptCode(ScriptCommandLine, CurrentPackage.DeploymentScript.UninstallationScriptCode);
                        break;
                    case 2:
                        CurrentPackage.DeploymentScript.PostUninstallationScriptCode = AddScriptCommandLineToScriptCode(ScriptCommandLine, CurrentPackage.DeploymentScript.PostUninstallationScriptCode);
                        break;
                    default:
                        break;
                }
            }
            // A command goes to the top of the history unless it matches the newest entry
            // case-insensitively. Example: with history [A, B], adding a is skipped because it
            // matches A, while adding B gives [B, A, B].
            if(ScriptCommandHistory.Count < 1 || ScriptCommandHistory[0].ToLower() != ScriptCommandLine.ToLower()) ScriptCommandHistory.Insert(0, ScriptCommandLine);
            ResetFunctionBuilder();
        }
        private bool CanExecuteCopyScriptCommandLineCommand()
        {
            return ScriptCommandLine != string.Empty;
        }
        /// <summary>
        /// Copies the line to the clipboard and records it in the history under the same rule as
        /// adding it.
        /// </summary>
        private void OnCopyScriptCommandLineCommand()
        {
            System.Windows.Clipboard.SetText(ScriptCommandLine);
            if (ScriptCommandHistory.Count < 1 || ScriptCommandHistory[0].ToLower() != ScriptCommandLine.ToLower()) ScriptCommandHistory.Insert(0, ScriptCommandLine);
            ResetFunctionBuilder();
        }
        private void OnChooseScriptCommandHistoryCommand(object commandStrObj)
        {
            var commandStr = commandStrObj as string;
            // The literal string "History" is ignored. Any other string becomes the command line,
            // and ResetFunctionBuilder keeps it because no function is selected afterwards.
            if (commandStr != "History")
            {
                ScriptCommandLine = commandStr;
                ResetFunctionBuilder();
            }
        }
        private void OnChooseExampleCommand(object commandStrObj)
        {
            var commandStr = commandStrObj as string;
            // Same as for the history, ignoring the literal string "Examples".
            if (commandStr != "Examples")
            {
                ScriptCommandLine = commandStr;
                ResetFunctionBuilder();
            }
        }
        private void OnGenerateScriptCommandLineCommand()
        {
            GenerateScriptCommand();
        }

        private bool CanExecuteAddCustomVariableCommand()
        {
            // Both the name and the value must be non-empty strings.
            return NewCustomVariable.Name != "" && NewCustomVariable.Value != "";
        }
        private void OnPopulateMSIPropertiesToAppVarsCommand()
        {
            PopulateMSIPropertiesToApplicationVariables(SelectedMSIFile);
        }
        /// <summary>
        /// Rebuilds the MSI list and selects the MSI whose three properties match the current
        /// vendor, name and version. When none match, SelectedMSIFile keeps its previous object.
        /// </summary>
        private void OnUnselectAppVarMSICommand()
        {
            RefreshMSIFiles();
            if (CurrentPackage.MSIFiles.Count > 0)
            {
                foreach (MSIFileInfo msiFile in CurrentPackage.MSIFiles)
                {
                    if (CurrentPackage.DeploymentScript.AppVendor.Value == msiFile.Properties["Manufacturer"] &&
                    CurrentPackage.DeploymentScript.AppName.Value == msiFile.Properties["ProductName"] &&
                    CurrentPackage.DeploymentScript.AppVersion.Value == msiFile.Properties["ProductVersion"])
                    {
                        SelectedMSIFile = msiFile;
                    }
                }
            }
        }

        private void OnAddCustomVariableCommand()
        {
            // A copy, data type included, is added, so resetting the form object afterwards does
            // not affect the stored variable.
            var customVariable = new PSADTAppVariable(NewCustomVariable.Name, NewCustomVariable.Value);
            customVariable.DataType = NewCustomVariable.DataType;
            CurrentPackage.DeploymentScript.AddCustomVariable(customVariable);
            NewCustomVariable = new PSADTAppVariable("", "");

        }
        private bool CanExecuteRemoveCustomVariableCommand()
        {
            return SelectedCustomVariable != null;
        }
        private void OnRemoveCustomVariableCommand()
        {
            CurrentPackage.DeploymentScript.RemoveCustomVariable(SelectedCustomVariable);
        }

        private void OnScriptCodeChangedCommand()
        {
            CurrentPackage.DeploymentScript.RefreshScriptCodeParts();
        }

        private void OnShowFunctionDescriptionPopupCommand(object functionObj)
        {
            FunctionOfPopup = functionObj as PSADTFunction;
            IsFunctionDescriptionPopupOpen = true;
        }

        private void OnCloseFunctionDescriptionPopupCommand()
        {
            FunctionOfPopup = null;
            IsFunctionDescriptionPopupOpen = false;
        }

        private void OnShowFunctionBuilderStepCommand(object stepIndexObj)
        {
            // The step arrives as a string and is parsed with int.Parse; a non-numeric or null
            // value throws.
            var stepIndex = int.Parse(stepIndexObj as string);
            CurrentFunctionBuilderStep = stepIndex;
        }
        private void OnShowInstallPhaseCommand(object param)
        {
            // Same parsing; 0, 1 and 2 select the pre-installation, installation and
            // post-installation phase.
            var scriptCodeIndex = int.Parse(param as string);
            DeploymentInstallationScriptCodeIndex = scriptCodeIndex;
        }

        private void OnShowUninstallPhaseCommand(object param)
        {
            var scriptCodeIndex = int.Parse(param as string);
            DeploymentUninstallationScriptCodeIndex = scriptCodeIndex;
        }

        private void OnGetGuidCommand()
        {

            // Opens two PowerShell consoles with their own window titles. Each lists the subkeys
            // of one Uninstall registry key, the plain one first and the WOW6432Node one second,
            // showing DisplayName, the key name (PSChildName) and UninstallString. The script
            // block is passed as -Command "& {...}", and -NoExit keeps each console open after the
            // listing.
            var powershellExePath = System.IO.Path.Combine(Environment.GetEnvironmentVariable("WinDir"), @"System32\WindowsPowerShell\v1.0\PowerShell.exe");

            // 32 Bit Guids
            var windowTitle = @"32 Bit Guids";
            string command = $"$host.ui.RawUI.WindowTitle = '{windowTitle}'; ";
            command += "GET-CHILDITEM HKLM:\\SOFTWARE\\MICROSOFT\\WINDOWS\\CURRENTVERSION\\UNINSTALL |FOREACH-OBJECT {GET-ITEMPROPERTY $_.PSPATH} | FT –WRAP DISPLAYNAME,PSCHILDNAME,UNINSTALLSTRING";

            System.Diagnostics.Process getGuidsx86 = new System.Diagnostics.Process();
            getGuidsx86.StartInfo.FileName = powershellExePath;
            getGuidsx86.StartInfo.Arguments = string.Format("{0} -Command \"& {1}\"", "-ExecutionPolicy Bypass -NoProfile -NoLogo -NoExit", "{" + command + "}");
            getGuidsx86.StartInfo.WorkingDirectory = Environment.GetEnvironmentVariable("HOMEDRIVE");


            //64 Bit Guids

            windowTitle = "64 Bit Guids";
            command = $"$host.ui.RawUI.WindowTitle = '{windowTitle}'; ";
            command += "GET-CHILDITEM HKLM:\\SOFTWARE\\WOW6432NODE\\MICROSOFT\\WINDOWS\\CURRENTVERSION\\UNINSTALL | FOREACH-OBJECT {GET-ITEMPROPERTY $_.PSPATH} | FT -WRAP DISPLAYNAME,PSCHILDNAME,UNINSTALLSTRING";


            System.Diagnostics.Process getGuidsx64 = new System.Diagnostics.Process();
            getGuidsx64.StartInfo.FileName = powershellExePath;
            getGuidsx64.StartInfo.Arguments = string.Format("{0} -Command \"& {1}\"", "-ExecutionPolicy Bypass -NoProfile -NoLogo -NoExit", "{" + command + "}");
            getGuidsx64.StartInfo.WorkingDirectory = Environment.GetEnvironmentVariable("HOMEDRIVE");



            getGuidsx86.Start();
            // The second process starts 500 ms after the first; Sleep blocks the calling thread
            // for that time.
            System.Threading.Thread.Sleep(500);
            getGuidsx64.Start();
        }

        private void OnBrowseValueBrowserFilePathCommand(object doInsertEnvVariablesObj)
        {
            // The parameter must be a boxed bool; it decides whether the chosen path is rewritten
            // with toolkit environment variables through InsertEnvironmentVariableInPath. The
            // other value-browser selections are cleared first, and the result goes into both
            // SelectedValueBrowserValue and the edited parameter.
            bool doInsertEnvVariables = (bool)doInsertEnvVariablesObj;
            FileDialogViewModel dialogViewModel = new FileDialogViewModel();
            dialogViewModel.Extension = "*.*";
            dialogViewModel.Filter = "All files (*.*)|*.*";
            dialogViewModel.SelectFileToOpenCommand.Execute(null);
            if (dialogViewModel.FileName == null || dialogViewModel.FileName.Length < 1)
                return;

            SelectedValueBrowserFilesFile = null;
            SelectedValueBrowserSupportFilesFile = null;
            SelectedValueBrowserScriptDirectoryVariable = null;
            SelectedValueBrowserEnvironmentVariable = null;
            if (doInsertEnvVariables)
            {
                SelectedValueBrowserValue = InsertEnvironmentVariableInPath(dialogViewModel.FileName);
                CurEditingSelectedToolkitFunctionParameter.Value = SelectedValueBrowserValue;
            }
            else
            {
                
                SelectedValueBrowserValue = dialogViewModel.FileName;
                CurEditingSelectedToolkitFunctionParameter.Value = SelectedValueBrowserValue;
            }

        }
        private void OnBrowseValueBrowserDirectoryPathCommand(object doInsertEnvVariablesObj)
        {
            bool doInsertEnvVariables = (bool)doInsertEnvVariablesObj;
            FileDialogViewModel dialogViewModel = new FileDialogViewModel();
            dialogViewModel.SelectDirectoryToOpenCommand.Execute(null);
            // Same flow for a folder; only a null Directory stops it.
            if (dialogViewModel.Directory == null)
                return;


            SelectedValueBrowserFilesFile = null;
            SelectedValueBrowserSupportFilesFile = null;
            SelectedValueBrowserScriptDirectoryVariable = null;
            SelectedValueBrowserEnvironmentVariable = null;
            if (doInsertEnvVariables)
            {
                SelectedValueBrowserValue = InsertEnvironmentVariableInPath(dialogViewModel.DirectoryName);
                CurEditingSelectedToolkitFunctionParameter.Value = SelectedValueBrowserValue;
            }
            else
            {

                SelectedValueBrowserValue = dialogViewModel.DirectoryName;
                CurEditingSelectedToolkitFunctionParameter.Value = SelectedValueBrowserValue;
            }

        }

        #endregion

    }
}
