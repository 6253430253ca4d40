/*
 * Collects packages that arrive by message, pairs each with SCCM import data prefilled from the
 * latest settings, and runs them through a PowerShell script one at a time. The constructor
 * registers for the settings and package messages. AddPackage builds the data for each new
 * package. OnRunCommand validates everything, then runs each package off the UI thread and records
 * a result. OnCancelCommand empties the lists and broadcasts the canceled message. A derived class
 * reuses this flow by passing its own messages and validation type and overriding Run, while
 * IsRunning gates both commands.
 */
using PSADTPackageWizard.Model;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PSADTPackageWizard.ViewModel
{
    /// <summary>
    /// Imports the packages that the package library sends into SCCM. Each package gets import
    /// data filled from the SCCM settings; all are validated before the first one runs through the
    /// import script.
    /// </summary>
    public class SccmImportViewModel : BaseChildViewModel
    {
        ObservableCollection<SccmImportPackage> _packages;
        SccmImportPackage _selectedPackage;
        ObservableCollection<SccmImportExecutionResult> _results;
        bool _isRunning;
        /// <summary>
        /// Set only by the settings-loaded message. Until that arrives it stays null, and new
        /// packages keep the data class's own defaults for the SCCM fields.
        /// </summary>
        SettingsViewModel _settings;
        readonly ViewModelMessages _canceledMessage;
        /// <summary>
        /// Copied into each package's data as its ValidationType, so one data class validates
        /// either an import or a deployment. This class passes "import".
        /// </summary>
        readonly string _validationType;

        public ObservableCollection<SccmImportPackage> Packages
        {
            get { return _packages; }
            set
            {
                _packages = value;
                NotifyPropertyChanged("Packages");
            }
        }

        public SccmImportPackage SelectedPackage
        {
            get { return _selectedPackage; }
            set
            {
                _selectedPackage = value;
                NotifyPropertyChanged("SelectedPackage");
            }
        }

        public ObservableCollection<SccmImportExecutionResult> Results
        {
            get { return _results; }
            set
            {
                _results = value;
                NotifyPropertyChanged("Results");
            }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                _isRunning = value;
                NotifyPropertyChanged("IsRunning");
            }
        }

        /// <summary>
        /// The names SccmApplicationImportData validates, each turned into detection code by
        /// CreateDetectionCode.
        /// </summary>
        public string[] DetectionMethods { get; } = { "Custom PowerShell Code", "File Path", "Registry Key", "Registry Value" };

        public ICommand RunCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public SccmImportViewModel(BaseParentViewModel parentViewModel)
            : this(parentViewModel, ViewModelMessages.ImportPackageInSccm, ViewModelMessages.ImportPackageInSccmCanceled, "import")
        {
        }

        protected SccmImportViewModel(BaseParentViewModel parentViewModel, ViewModelMessages packageMessage, ViewModelMessages canceledMessage, string validationType)
            : base(parentViewModel)
        {
            parentViewModel.AddChildViewModel(this);
            _canceledMessage = canceledMessage;
            _validationType = validationType;
            Packages = new ObservableCollection<SccmImportPackage>();
            Results = new ObservableCollection<SccmImportExecutionResult>();
            // Run needs at least one package and no run in progress. Cancel is blocked while
            // running, so the lists can't be cleared mid-run.
            RunCommand = new DelegateCommand(param => OnRunCommand(), param => !IsRunning && Packages.Count > 0);
            CancelCommand = new DelegateCommand(param => OnCancelCommand(), param => !IsRunning);

            // The settings view model is sent once at its start; its SCCM values are read whenever a
            // package arrives, so they are the current ones.
            Communicator.Register(new ViewModelMessage(ViewModelMessages.SccmSettingsLoaded), settingsObj => _settings = settingsObj as SettingsViewModel);
            Communicator.Register(new ViewModelMessage(packageMessage), packageObj => AddPackage(packageObj as Package));
        }

        private void AddPackage(Package package)
        {
            // A message that isn't a Package arrives as null through the as cast and is ignored.
            // The same package instance is never listed twice.
            if (package == null || Packages.Any(p => p.Package == package)) return;
            var data = new SccmApplicationImportData { PackagePath = package.Directory.FullName, ValidationType = _validationType };
            if (_settings != null)
            {
                data.Server = _settings.SccmServerSetting ?? "";
                data.SiteCode = _settings.SccmSiteCodeSetting ?? "";
                data.ContentSharePath = _settings.SccmContentSharePathSetting ?? "";
                data.DistributionPointGroup = _settings.SccmDistributionPointGroupSetting ?? "";
                data.DeviceCollection = _settings.SccmDeviceCollectionSetting ?? "";
                data.UserCollection = _settings.SccmUserCollectionSetting ?? "";
                data.AccountDomain = _settings.SccmAccountDomainSetting ?? "";
                data.AccountUserName = _settings.SccmAccountUserNameSetting ?? "";
            }
            // Starts on the device collection, which also fills Collection from it.
            data.IsDeviceCollection = true;
            Packages.Add(new SccmImportPackage(package, data));
            // Only the first package added is selected automatically; later ones leave the
            // selection as it is.
            if (SelectedPackage == null) SelectedPackage = Packages[0];
        }

        /// <summary>
        /// Validates every package first and stops at the first invalid one, selecting it so its
        /// errors show. Otherwise runs the packages one after another and lists each result.
        /// </summary>
        private async void OnRunCommand()
        {
            foreach (var importPackage in Packages)
            {
                importPackage.SccmApplicationImportData.DoValidation = true;
                importPackage.SccmApplicationImportData.ValidationType = _validationType;
                importPackage.SccmApplicationImportData.Validate();
            }
            // Every package was validated above, not just the selected one, so this finds the
            // first invalid package in list order.
            var invalidPackage = Packages.FirstOrDefault(p => p.SccmApplicationImportData.HasErrors);
            if (invalidPackage != null)
            {
                SelectedPackage = invalidPackage;
                return;
            }

            IsRunning = true;
            Results.Clear();
            // Loops over a copy because the awaits below let messages add packages while the loop
            // runs. Changing the live collection during a foreach would throw; a package added
            // this way is not run in this pass.
            foreach (var importPackage in Packages.ToList())
            {
                var data = importPackage.SccmApplicationImportData;
                // The detection code is rebuilt from the current detection fields just before each
                // run.
                data.DetectionCode = CreateDetectionCode(data);
                // A blank or whitespace user name gives an empty account. Otherwise the account is
                // domain and user joined by a backslash: CORP and svc give "CORP\svc", and an
                // empty domain gives "\svc".
                string account = data.AccountUserName.Trim() == "" ? "" : data.AccountDomain + "\\" + data.AccountUserName;
                string output;
                try
                {
                    // The script runs on a thread-pool thread so the window stays responsive. The
                    // packages run one after another, never in parallel.
                    output = (await Task.Run(() => Run(data, account, data.AccountPassword))).ToString();
                }
                catch (Exception ex)
                {
                    // An exception becomes that package's result text, and the loop goes on with
                    // the next package.
                    output = ex.Message;
                }
                Results.Add(new SccmImportExecutionResult { ImportPackage = importPackage, ExecutionResult = output });
            }
            IsRunning = false;
        }

        /// <summary>
        /// The deploy view model overrides this to run its deploy script instead. It receives the
        /// combined account and the password.
        /// </summary>
        protected virtual PowershellExecutionResult Run(SccmApplicationImportData data, string account, string password)
        {
            return new SccmApplicationImporter(ScriptPath("SccmImportApplication.ps1")).ImportApplication(data, account, password);
        }

        /// <summary>
        /// The scripts are copied into the Scripts folder beside the program.
        /// </summary>
        protected static string ScriptPath(string scriptName)
        {
            return Path.Combine(App.GetFolderPath(), "Scripts", scriptName);
        }

        private void OnCancelCommand()
        {
            Packages.Clear();
            Results.Clear();
            SelectedPackage = null;
            // Sent with no payload, after the lists are emptied.
            Communicator.NotifyRegistered(new ViewModelMessage(_canceledMessage), null);
        }

        /// <summary>
        /// PowerShell detection code for the chosen method: it writes to the output when the
        /// application is installed. The importer turns single quotes into double quotes, so only
        /// double quotes are used.
        /// </summary>
        public static string CreateDetectionCode(SccmApplicationImportData data)
        {
            switch (data.DetectionMethod)
            {
                case "File Path":
                    // Doubled braces are format escapes for literal braces. For example,
                    // C:\App\a.exe gives: if (Test-Path -LiteralPath "C:\App\a.exe" -PathType
                    // Leaf) { Write-Output "Installed" }.
                    return string.Format("if (Test-Path -LiteralPath \"{0}\" -PathType Leaf) {{ Write-Output \"Installed\" }}", data.DetectionFilePath);
                case "Registry Key":
                    // The Registry:: prefix lets Test-Path take a plain hive path such as
                    // HKEY_LOCAL_MACHINE\SOFTWARE\App. Only the key's existence is checked.
                    return string.Format("if (Test-Path -LiteralPath \"Registry::{0}\") {{ Write-Output \"Installed\" }}", data.DetectionRegistryKeyPath);
                case "Registry Value":
                    string value = string.Format("(Get-ItemProperty -LiteralPath \"Registry::{0}\" -Name \"{1}\" -ErrorAction SilentlyContinue)", data.DetectionRegistryKeyPath, data.DetectionRegistryValueName);
                    // An empty content string checks only that the value exists: with
                    // SilentlyContinue, a missing value yields nothing and the condition is false.
                    if (data.DetectionRegistryValueContent == "")
                        return string.Format("if ({0}) {{ Write-Output \"Installed\" }}", value);
                    // Otherwise the named property is compared to the content. For example, name
                    // Version and content 1.2 give (...)."Version" -eq "1.2".
                    return string.Format("if ({0}.\"{1}\" -eq \"{2}\") {{ Write-Output \"Installed\" }}", value, data.DetectionRegistryValueName, data.DetectionRegistryValueContent);
                default:
                    // Reached for "Custom PowerShell Code" and for any other method name; the
                    // custom code is returned unchanged.
                    return data.DetectionCustomCode;
            }
        }
    }
}
