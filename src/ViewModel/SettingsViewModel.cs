/*
 * Backs the settings screen. It loads Settings.xml from the application data folder, keeps a
 * reference to each setting's XmlElement, and has the property setters write edits straight into
 * those elements, so saving is a single document write. Toolkit and package library folders can be
 * chosen with a folder browser or pasted from the clipboard; each candidate is checked before it
 * is accepted, and any problem is shown in a dialog. Saving writes the XML, sends the toolkit and
 * library path through Communicator, records them as rollback snapshots, then saves the toolkit's
 * own config. LoadSettings must run before any XML-writing setter, because those setters write
 * into elements it looks up.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PSADTPackageWizard.Model;
using System.IO;
using System.Xml;
using System.Windows.Controls;
using System.Diagnostics;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro;
using MahApps.Metro.Controls;
using System.ComponentModel;
using System.Xaml;
namespace PSADTPackageWizard.ViewModel
{
    /// <summary>
    /// View model for the application settings. Each setting keeps a string or bool value plus the
    /// XmlElement of the loaded settings document that persists it.
    /// </summary>
    public class SettingsViewModel : BaseChildViewModel
    {
        #region Fields
        /// <summary>
        /// The parent view model, cast to MainWindowViewModel; the constructor uses it right away
        /// to register this child.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// In-memory copy of Settings.xml. The element fields below point into it, so setters
        /// change it in place and SaveSettingsXmlDocument or the save command writes it back whole.
        /// </summary>
        private XmlDocument _xmlDocument;

        private string _toolkitPath;
        private XmlElement _toolkitPathXmlElement;

        private string _packageLibraryPath;
        private XmlElement _packageLibraryPathXmlElement;

        private bool _isLicenseAgreementAccepted;
        private XmlElement _isLicenseAgreementAcceptedXmlElement;

        private string _sccmServerSetting;
        private XmlElement _sccmServerSettingXmlElement;
        
        private string _sccmContentSharePathSetting;
        private XmlElement _sccmContentSharePathSettingXmlElement;

        private string _sccmDeviceCollectionSetting;
        private XmlElement _sccmDeviceCollectionSettingXmlElement;

        private string _sccmUserCollectionSetting;
        private XmlElement _sccmUserCollectionSettingXmlElement;

        private string _sccmAccountDomainSetting;

        private string _sccmSiteCodeSetting;
        private XmlElement _sccmSiteCodeSettingXmlElement;

        private string _sccmDistributionPointGroupSetting;
        private XmlElement _sccmDistributionPointGroupSettingXmlElement;

        private string _sccmAccountUserNameSetting;
        private XmlElement _sccmAccountUserNameSettingXmlElement;

        private PSADToolkit _toolkit;
        /// <summary>
        /// Toolkit as it was after loading or after the last successful save; browse, paste and
        /// save failures restore Toolkit from it.
        /// </summary>
        private PSADToolkit _beforeSavingToolkit;
        /// <summary>
        /// Package library path as of loading or the last successful save, used to roll back
        /// PackageLibraryPath when the settings XML can't be saved.
        /// </summary>
        private string _beforeSavingPackageLibraryPath;
        #endregion

        #region Properties
        /// <summary>
        /// Folder of the extracted toolkit. The setter does nothing when the value is unchanged, so
        /// no XML write or change notification happens then.
        /// </summary>
        public string ToolkitPath
        {
            get { return _toolkitPath; }
            set
            {
                if (_toolkitPath != value)
                {
                    _toolkitPath = value;
                    _toolkitPathXmlElement.SetAttribute("Value", value);
                    NotifyPropertyChanged("ToolkitPath");
                }
            }
        }

        /// <summary>
        /// Root folder of the package library. Unlike ToolkitPath, every assignment writes the XML
        /// attribute and notifies, even with the same value.
        /// </summary>
        public string PackageLibraryPath
        {
            get { return _packageLibraryPath; }
            set
            {
                _packageLibraryPath = value;
                _packageLibraryPathXmlElement.SetAttribute("Value", value);
                NotifyPropertyChanged("PackageLibraryPath");
            }
        }

        /// <summary>
        /// Holds the PSADToolkit built from ToolkitPath. It has no XML element, so it is persisted
        /// only through ToolkitPath and through Toolkit.Config.Save in the save command.
        /// </summary>
        public PSADToolkit Toolkit
        {
            get { return _toolkit; }
            set { _toolkit = value; NotifyPropertyChanged("Toolkit"); }
        }

        public string SccmServerSetting
        {
            get { return _sccmServerSetting; }
            set
            {
                _sccmServerSetting = value;
                _sccmServerSettingXmlElement.SetAttribute("Value", value);
                NotifyPropertyChanged("SccmServerSetting");
            }
        }
        public string SccmSiteCodeSetting
        {
            get { return _sccmSiteCodeSetting; }
            set
            {
                _sccmSiteCodeSetting = value;
                _sccmSiteCodeSettingXmlElement.SetAttribute("Value", value);
                NotifyPropertyChanged("SccmSiteCodeSetting");
            }
        }
        public string SccmContentSharePathSetting
        {
            get { return _sccmContentSharePathSetting; }
            set
            {
                _sccmContentSharePathSetting = value;
                _sccmContentSharePathSettingXmlElement.SetAttribute("Value", value);
                NotifyPropertyChanged("SccmContentSharePathSetting");
            }
        }
        public string SccmDistributionPointGroupSetting
        {
            get { return _sccmDistributionPointGroupSetting; }
            set
            {
                _sccmDistributionPointGroupSetting = value;
                _sccmDistributionPointGroupSettingXmlElement.SetAttribute("Value", value);
                NotifyPropertyChanged("SccmDistributionPointGroupSetting");
            }
        }
        public string SccmDeviceCollectionSetting
        {
            get { return _sccmDeviceCollectionSetting; }
            set
            {
                _sccmDeviceCollectionSetting = value;
                _sccmDeviceCollectionSettingXmlElement.SetAttribute("Value", value);
                NotifyPropertyChanged("SccmDeviceCollectionSetting");
            }
        }
        public string SccmUserCollectionSetting
        {
            get { return _sccmUserCollectionSetting; }
            set
            {
                _sccmUserCollectionSetting = value;
                _sccmUserCollectionSettingXmlElement.SetAttribute("Value", value);
                NotifyPropertyChanged("SccmUserCollectionSetting");
            }
        }

        /// <summary>
        /// Username part of the SCCM account. The stored attribute gets the domain prefix whenever
        /// a domain is set, so the XML always holds the combined form.
        /// </summary>
        public string SccmAccountUserNameSetting
        {
            get
            {
                return _sccmAccountUserNameSetting;
            }
            set
            {
                _sccmAccountUserNameSetting = value;
                // Example: domain "DOMAIN" and value "pkgadmin" store "DOMAIN\pkgadmin"; with a
                // null or empty domain the plain "pkgadmin" is stored.
                _sccmAccountUserNameSettingXmlElement.SetAttribute("Value", string.IsNullOrEmpty(SccmAccountDomainSetting) ? value : SccmAccountDomainSetting + "\\" + value);
                NotifyPropertyChanged("SccmAccountUserNameSetting");
            }
        }
        /// <summary>
        /// Domain part of the SCCM account. The setter rebuilds the username element's value from
        /// the new domain and the current username.
        /// </summary>
        public string SccmAccountDomainSetting
        {
            get
            {
                return _sccmAccountDomainSetting;
            }
            set
            {
                _sccmAccountDomainSetting = value;
                // The backslash is added even when the domain is empty, so an empty domain stores
                // "\pkgadmin".
                _sccmAccountUserNameSettingXmlElement.SetAttribute("Value", value + "\\" + SccmAccountUserNameSetting);
                NotifyPropertyChanged("SccmAccountDomainSetting");
            }
        }

        /// <summary>
        /// License acceptance flag. The setter writes "True" or "False" to the XML and raises no
        /// change notification.
        /// </summary>
        public bool IsLicenseAgreementAccepted
        {
            get { return _isLicenseAgreementAccepted; }
            set
            {
                // The value is converted with bool.ToString, which gives "True" or "False";
                // LoadSettings reads it back with Boolean.TryParse.
                _isLicenseAgreementAccepted = value;
                _isLicenseAgreementAcceptedXmlElement.SetAttribute("Value", value.ToString());
            }
        }

        public ICommand BrowseToolkitPathCommand { get; set; }
        public ICommand PasteToolkitPathCommand { get; set; }
        public ICommand BrowsePackageLibraryPathCommand { get; set; }
        public ICommand PastePackageLibraryPathCommand { get; set; }

        public ICommand SaveApplicationSettingsCommand { get; set; }
        public ICommand OpenToolkitWebsiteCommand { get; set; }
        #endregion

        /// <summary>
        /// Registers itself with the main window view model, loads the settings, then creates the
        /// commands. The commands are created after loading, so their can-execute checks see the
        /// loaded paths.
        /// </summary>
        public SettingsViewModel(BaseParentViewModel mainWindowViewModel)
            :base(mainWindowViewModel)
        {
            // A parent of any other type yields null here, and the next call then throws.
            _mainWindowViewModel = mainWindowViewModel as MainWindowViewModel;

            _mainWindowViewModel.AddChildViewModel(this);

            // Throws, wrapping the cause, if the file can't be read or any expected Setting
            // element or Value attribute is missing.
            LoadSettings();

            BrowseToolkitPathCommand = new DelegateCommand(param => OnBrowseToolkitPathCommand());
            // Paste is enabled only while the clipboard holds the path of an existing directory.
            PasteToolkitPathCommand = new DelegateCommand(param => OnPasteToolkitPathCommand(), param => OnCanPasteToolkitPathCommand());

            BrowsePackageLibraryPathCommand = new DelegateCommand(param => OnBrowsePackageLibraryPathCommand());
            PastePackageLibraryPathCommand = new DelegateCommand(param => OnPastePackageLibraryPathCommand(), param => OnCanPastePackageLibraryPathCommand());

            // Save is enabled only while both ToolkitPath and PackageLibraryPath are non-empty.
            SaveApplicationSettingsCommand = new DelegateCommand(param => OnSaveApplicationSettingsCommand(), param => OnCanSaveApplicationSettingsCommand());
            OpenToolkitWebsiteCommand = new DelegateCommand(param => OnOpenToolkitWebsiteCommand());
        }

        /// <summary>
        /// Reads every setting from the XML. Each element is looked up before its property is
        /// assigned, because the setter writes back into that element. Listeners are told when the
        /// library path, the SCCM settings and the toolkit become available.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                _xmlDocument = new XmlDocument();
                _xmlDocument.Load(GetSettingsXmlFilePath());

                // The XPath "//Setting[@Name='...']" matches the first Setting element with that
                // Name anywhere in the document; a missing one yields null and fails on the next
                // line.
                _toolkitPathXmlElement = _xmlDocument.SelectSingleNode("//Setting[@Name='ToolkitPath']") as XmlElement;
                ToolkitPath = _toolkitPathXmlElement.Attributes["Value"].Value;

                _isLicenseAgreementAcceptedXmlElement = _xmlDocument.SelectSingleNode("//Setting[@Name='LicenseAccepted']") as XmlElement;
                // Parses straight into the backing field, so the element isn't rewritten. A value
                // that isn't "True" or "False" (case-insensitive) leaves the flag false.
                Boolean.TryParse(_isLicenseAgreementAcceptedXmlElement.Attributes["Value"].Value, out _isLicenseAgreementAccepted);

                _packageLibraryPathXmlElement = _xmlDocument.SelectSingleNode("//Setting[@Name='PackageLibraryPath']") as XmlElement;
                // A stored library path whose folder no longer exists is not loaded, so
                // PackageLibraryPath stays null and Save remains disabled until a folder is
                // chosen.
                if (Directory.Exists(_packageLibraryPathXmlElement.Attributes["Value"].Value))
                {
                    PackageLibraryPath = _packageLibraryPathXmlElement.Attributes["Value"].Value;
                    // Loaded paths count as saved, so a failed save rolls back to them.
                    _beforeSavingPackageLibraryPath = PackageLibraryPath;
                    Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.PackageLibraryPathLoaded), PackageLibraryPath);
                }

                _sccmServerSettingXmlElement = _xmlDocument.SelectSingleNode("//Setting[@Name='SccmServer']") as XmlElement;
                SccmServerSetting = _sccmServerSettingXmlElement.Attributes["Value"].Value;

                _sccmSiteCodeSettingXmlElement = _xmlDocument.SelectSingleNode("//Setting[@Name='SccmSiteCode']") as XmlElement;
                SccmSiteCodeSetting = _sccmSiteCodeSettingXmlElement.Attributes["Value"].Value;

                _sccmContentSharePathSettingXmlElement = _xmlDocument.SelectSingleNode("//Setting[@Name='SccmContentSharePath']") as XmlElement;
                SccmContentSharePathSetting = _sccmContentSharePathSettingXmlElement.Attributes["Value"].Value;

                _sccmDistributionPointGroupSettingXmlElement = _xmlDocument.SelectSingleNode("//Setting[@Name='SccmDistributionPointGroup']") as XmlElement;
                SccmDistributionPointGroupSetting = _sccmDistributionPointGroupSettingXmlElement.Attributes["Value"].Value;

                _sccmDeviceCollectionSettingXmlElement = _xmlDocument.SelectSingleNode("//Setting[@Name='SccmDeviceCollection']") as XmlElement;
                SccmDeviceCollectionSetting = _sccmDeviceCollectionSettingXmlElement.Attributes["Value"].Value;

                _sccmUserCollectionSettingXmlElement = _xmlDocument.SelectSingleNode("//Setting[@Name='SccmUserCollection']") as XmlElement;
                SccmUserCollectionSetting = _sccmUserCollectionSettingXmlElement.Attributes["Value"].Value;

                _sccmAccountUserNameSettingXmlElement = _xmlDocument.SelectSingleNode("//Setting[@Name='SccmAccountUsername']") as XmlElement;
                SccmAccountUserNameSetting = _sccmAccountUserNameSettingXmlElement.Attributes["Value"].Value;

                if (SccmAccountUserNameSetting != null || SccmAccountUserNameSetting.Trim() != "")
                {
                    if (SccmAccountUserNameSetting.Contains("\\"))
                    {
                        // Only the first two parts are used: "A\B\C" gives domain "A" and username
                        // "B".
                        String[] parts = SccmAccountUserNameSetting.Split('\\');
                        String username = parts[1];
                        String domain = parts[0];
                        // Trace for "DOMAIN\pkgadmin": setting the domain first writes
                        // "DOMAIN\DOMAIN\pkgadmin", because the username still holds the combined
                        // text. The next line sets username "pkgadmin", and since the domain is
                        // now non-empty, the element goes back to "DOMAIN\pkgadmin".
                        SccmAccountDomainSetting = domain;
                        SccmAccountUserNameSetting = username;
                    }
                }


                // The SCCM views read their defaults from this view model.
                Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.SccmSettingsLoaded), this);

                // The toolkit is built only when the stored folder exists, so Toolkit stays null
                // after loading a missing path.
                if (Directory.Exists(ToolkitPath))
                {
                    Toolkit = new PSADToolkit(ToolkitPath);
                    Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.ToolkitLoaded), Toolkit);
                    // The loaded toolkit becomes the rollback target for later browse, paste and
                    // save failures.
                    _beforeSavingToolkit = Toolkit;

                    // If the toolkit reports a different full directory name than the stored path,
                    // ToolkitPath takes that name, so the XML holds the normalized path. It is
                    // written to disk on the next save.
                    if (ToolkitPath != Toolkit.Directory.FullName)
                    {
                        ToolkitPath = Toolkit.Directory.FullName;
                    }
                }
            }
            catch(Exception ex)
            {
                // Every load failure surfaces as this one exception, with the cause as
                // InnerException.
                throw new Exception("The Settings couldn't get loaded properly",ex);
            }
        }

        private String GetSettingsXmlFilePath()
        {
            String settingsXmlFilePath = "";
            // Resolves to <app data folder>\Settings\Settings.xml; Path.Combine keeps the trailing
            // separator of "Settings\" without doubling it.
            settingsXmlFilePath = Path.Combine(App.GetAppDataFolderPath(),@"Settings\", "Settings.xml");
            return settingsXmlFilePath;
        }

        /// <summary>
        /// Writes the current in-memory document, including edits not yet saved with the save
        /// command, without the notifications or snapshot updates the save command does.
        /// </summary>
        public void SaveSettingsXmlDocument()
        {
            _xmlDocument.Save(GetSettingsXmlFilePath());
        }

        /// <summary>
        /// Browse to directory command method
        /// </summary>
        private void OnBrowseToolkitPathCommand()
        {
            // The dialog view model is run synchronously by executing its select-directory
            // command; a null Directory means the user cancelled.
            FileDialogViewModel fileDialogViewModel = new FileDialogViewModel();
            fileDialogViewModel.SelectDirectoryToOpenCommand.Execute(null);
            if (fileDialogViewModel.Directory != null)
            {
                // Choosing the folder already configured does nothing.
                if (ToolkitPath != fileDialogViewModel.DirectoryName)
                {
                    try
                    {
                        String selectedToolkitDirectoryPath = fileDialogViewModel.DirectoryName;
                        DirectoryInfo selectedDirectoryInfo = new DirectoryInfo(selectedToolkitDirectoryPath);
                        // A null Parent means a drive root such as "D:\". It is refused here,
                        // which also keeps CheckToolkitFolder away from its parent lookup, where a
                        // null parent would throw.
                        if (selectedDirectoryInfo.Parent == null)
                        {
                            DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                                "Application Settings",
                                                                "The specified toolkit path is not valid! The path points to a harddrive which is not permitted." + Environment.NewLine + "Choose the directory of the downloaded and extracted toolkit.");
                            return;
                        }

                        // Returns the folder that actually holds Deploy-Application.exe, which can
                        // be a subfolder or the parent of the one picked, or throws when none is
                        // found.
                        String checkedToolkitFolderPath = CheckToolkitFolder(selectedToolkitDirectoryPath);

                        // Any failure from here on falls back to the last saved toolkit, and
                        // ToolkitPath in the XML keeps its value.
                        Toolkit = new PSADToolkit(checkedToolkitFolderPath);
                        if (checkedToolkitFolderPath != ToolkitPath)
                            ToolkitPath = checkedToolkitFolderPath;
                        
                    }
                    catch (UnauthorizedAccessException)
                    {
                        Toolkit = _beforeSavingToolkit;
                        DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                                "Application Settings",
                                                                "The specified toolkit directory is not valid because your current user have not enough rights to access the toolkit directory");
                    }
                    catch(Exception ex)
                    {
                        Toolkit = _beforeSavingToolkit;
                        DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                                "Application Settings",
                                                                "The specified toolkit directory is not valid! The following error occurred:"
                                                                +Environment.NewLine
                                                                +ex.Message);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Lets the user pick a package library folder. It is accepted only when
        /// CheckPackageLibraryPath returns true; that check shows its own dialogs for rejected
        /// folders and throws for access or IO errors, which are caught below.
        /// </summary>
        private void OnBrowsePackageLibraryPathCommand()
        {
            FileDialogViewModel fileDialogViewModel = new FileDialogViewModel();
            fileDialogViewModel.SelectDirectoryToOpenCommand.Execute(null);
            if (fileDialogViewModel.Directory != null)
            {
                if (PackageLibraryPath != fileDialogViewModel.DirectoryName)
                {
                    try
                    {
                        String selectedPackageLibraryPath = fileDialogViewModel.DirectoryName;
                        Boolean checkResult = CheckPackageLibraryPath(selectedPackageLibraryPath);
                        if(checkResult)
                            PackageLibraryPath = selectedPackageLibraryPath;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Access errors from the write test end up here; PackageLibraryPath keeps
                        // its previous value.
                        DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                                "Application Settings",
                                                                "The specified package library path is not valid! Your current user have not enough rights to access the package library directory");
                    }
                    catch (Exception ex)
                    {
                        DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                                "Application Settings",
                                                                "The specified package library path is not valid! The following error occurred:"
                                                                + Environment.NewLine
                                                                + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Can-execute check for pasting a library path. It returns true only for clipboard text
        /// naming an existing directory; Directory.Exists returns false for malformed paths rather
        /// than throwing.
        /// </summary>
        private Boolean OnCanPastePackageLibraryPathCommand()
        {
            if (Clipboard.ContainsText())
            {
                String clipboardText = Clipboard.GetText();
                try
                {
                    if (Directory.Exists(clipboardText))
                        return true;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Pastes the clipboard text as the package library path, validated the same way as a
        /// browsed folder. Text equal to the current path is ignored.
        /// </summary>
        private void OnPastePackageLibraryPathCommand()
        {
            String clipboardText = Clipboard.GetText();
            if (PackageLibraryPath != clipboardText)
            {
                try
                {
                    String selectedPackageLibraryPath = clipboardText;
                    Boolean checkResult = CheckPackageLibraryPath(selectedPackageLibraryPath);

                    if (checkResult)
                        PackageLibraryPath = selectedPackageLibraryPath;
                }
                catch (UnauthorizedAccessException)
                {
                    DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                            "Application Settings",
                                                            "The specified package library path is not valid! Your current user have not enough rights to access the package library directory");
                }
                catch (Exception ex)
                {
                    DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                            "Application Settings",
                                                            "The specified package library path is not valid! The following error occurred:"
                                                            + Environment.NewLine
                                                            + ex.Message);
                }
            }
        }

        /// <summary>
        /// Can-execute check for pasting a toolkit path, with the same rule as for the library
        /// path: the text must name an existing directory.
        /// </summary>
        private bool OnCanPasteToolkitPathCommand()
        {
            if (Clipboard.ContainsText())
            {
                String clipboardText = Clipboard.GetText();
                try
                {
                    if (Directory.Exists(clipboardText))
                        return true;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Pastes the clipboard text as the toolkit path, with the same steps as browsing: reject
        /// drive roots, locate Deploy-Application.exe, build the toolkit, and roll back to the last
        /// saved toolkit on failure.
        /// </summary>
        private void OnPasteToolkitPathCommand()
        {
            String clipboardText = Clipboard.GetText();
            if (ToolkitPath != clipboardText)
            {
                try
                {
                    String selectedToolkitDirectoryPath = clipboardText;
                    DirectoryInfo selectedDirectoryInfo = new DirectoryInfo(selectedToolkitDirectoryPath);
                    // Drive roots are refused before CheckToolkitFolder, whose parent lookup needs
                    // a non-null Parent.
                    if (selectedDirectoryInfo.Parent == null)
                    {
                        DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                            "Application Settings",
                                                            "The specified toolkit path is not valid! The path points to a harddrive which is not permitted." + Environment.NewLine + "Choose the directory of the downloaded and extracted toolkit.");
                        return;
                    }
                    
                    String checkedToolkitFolderPath = CheckToolkitFolder(selectedToolkitDirectoryPath);
                    // Toolkit is replaced before ToolkitPath; if building it throws, ToolkitPath
                    // and its XML element keep the old value.
                    Toolkit = new PSADToolkit(checkedToolkitFolderPath);
                    if (checkedToolkitFolderPath != ToolkitPath)
                        ToolkitPath = checkedToolkitFolderPath;
                    
                }
                catch (UnauthorizedAccessException)
                {
                    Toolkit = _beforeSavingToolkit;
                    DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                            "Application Settings",
                                                            "The specified toolkit directory is not valid because your current user have not enough rights to access the toolkit directory");
                }
                catch (Exception ex)
                {
                    Toolkit = _beforeSavingToolkit;
                    DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                            "Application Settings",
                                                            "The specified toolkit directory is not valid! The following error occurred:"
                                                            + Environment.NewLine
                                                            + ex.Message);
                }
            }
        }

        /// <summary>
        /// Both paths must be non-null and non-empty. Whether the folders still exist is not
        /// checked here.
        /// </summary>
        private Boolean OnCanSaveApplicationSettingsCommand()
        {
            Boolean canSave = false;
            if(ToolkitPath != null && ToolkitPath != "" && PackageLibraryPath != null && PackageLibraryPath != "")
            {
                canSave = true;
            }
            
            return canSave;
        }

        /// <summary>
        /// Saves in two stages: first the settings XML together with the notifications and snapshot
        /// update, then the toolkit's own config, but only if the first stage succeeded. The last
        /// error message set is the one shown.
        /// </summary>
        private async void OnSaveApplicationSettingsCommand()
        {
            String successMessage = "The Settings are successfully saved!";
            String errorMessage = "";
            Boolean wasError = false;

            try
            {
                // Writes the whole document; the setters have already put every edit into it.
                _xmlDocument.Save(GetSettingsXmlFilePath());

                if (Toolkit != null)
                    Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.ToolkitChanged), Toolkit);
                if (PackageLibraryPath != null && PackageLibraryPath != String.Empty)
                    Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.PackageLibraryPathChanged), PackageLibraryPath);

                // The snapshots move only on success, so later failures roll back to this state.
                _beforeSavingToolkit = Toolkit;
                _beforeSavingPackageLibraryPath = PackageLibraryPath;
            }
            catch (Exception ex)
            {
                Toolkit = _beforeSavingToolkit;
                // Restoring through the setters also puts the snapshot values back into the
                // in-memory XML elements; ToolkitPath is not restored here.
                PackageLibraryPath = _beforeSavingPackageLibraryPath;
                wasError = true;
                errorMessage = "The Application Settings couldn't be saved because the following error occurred:" + Environment.NewLine + ex.Message;
            }            

            if (!wasError)
            {
                try
                {
                    // Saves the toolkit's own configuration, which is separate from Settings.xml;
                    // if it fails, Settings.xml has already been written.
                    Toolkit.Config.Save();
                }
                catch(Exception ex)
                {
                    wasError = true;
                    errorMessage = "The Toolkit Settings couldn't be saved because of the following error:"+Environment.NewLine+ex.Message;
                }
            }

            if (!wasError)
            {
                DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, "Settings", successMessage);
                
            }
            else
            {
                DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, "Settings", errorMessage);
            }
        }

        /// <summary>
        /// Hands the toolkit's website address to Process.Start, which opens it with the shell's
        /// default handler.
        /// </summary>
        private void OnOpenToolkitWebsiteCommand()
        {
            Process.Start("http://psappdeploytoolkit.com/");
        }

        /// <summary>
        /// Finds the real toolkit folder from a chosen one by searching for Deploy-Application.exe
        /// in three places: directly in the folder, then exactly one copy anywhere below it, then
        /// directly in its parent. It returns that file's folder and throws when none of these
        /// matches.
        /// </summary>
        private String CheckToolkitFolder(String toolkitDirectoryPath)
        {
            if (Directory.Exists(toolkitDirectoryPath))
            {
                DirectoryInfo toolkitDir = new DirectoryInfo(toolkitDirectoryPath);
                if (toolkitDir.GetFiles("Deploy-Application.exe").Length == 1)
                {
                    return toolkitDir.FullName;
                }
                else if (toolkitDir.GetFiles("Deploy-Application.exe", SearchOption.AllDirectories).Length == 1)
                {
                    FileInfo[] files = toolkitDir.GetFiles("Deploy-Application.exe",SearchOption.AllDirectories);
                    return files[0].Directory.FullName;
                }
                else if (toolkitDir.Parent.GetFiles("Deploy-Application.exe", SearchOption.TopDirectoryOnly).Length == 1)
                {
                    FileInfo[] files = toolkitDir.Parent.GetFiles("Deploy-Application.exe", SearchOption.TopDirectoryOnly);
                    return files[0].Directory.FullName;
                }
                else
                {
                    throw new Exception("Not valid toolkit directory. Couldn't find  any toolkit files in it.");
                }
            }
            else
            {
                throw new Exception("Not valid toolkit directory. Couldn't find  any toolkit files in it.");
            }
        }

        /// <summary>
        /// Decides whether a folder can serve as the package library. Drive roots are refused,
        /// write access is proven with a throw-away folder and file, and the contents are then
        /// checked. Rejections return false after showing a dialog; IO and access errors are
        /// rethrown to the calling command, which shows them.
        /// </summary>
        private Boolean CheckPackageLibraryPath(String packageLibraryPathToCheck)
        {
            Boolean pathIsValid = false;

            DirectoryInfo packageLibraryDirInfo = new DirectoryInfo(packageLibraryPathToCheck);

            // Example: "D:\" is refused, while a UNC path such as "\\server\share" is let through
            // even though its DirectoryInfo also has no parent.
            if(!packageLibraryDirInfo.FullName.StartsWith(@"\\") && packageLibraryDirInfo.Parent == null)
            {
                DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                "Application Settings",
                                                "The specified package library path is not valid! The path points to a  harddrive which is not permitted." + Environment.NewLine+" You should make a new directory for your package library.");
                return false;
            }
            else
            {
                // Write access is proven by creating "#test<guid>\test.dat" and then removing both
                // in the finally block. The unique name keeps any existing folder out of it.
                String directoryPathOfTestDirectory = Path.Combine(packageLibraryPathToCheck, "#test" + Guid.NewGuid().ToString("N"));
                String filePath = "";
                FileStream fileStream = null;
                //try to make an directory an write in it - It should be not very slowly
                try
                {
                    // CreateDirectory also creates the library folder itself if it does not exist
                    // yet; OpenWrite then needs write access inside it.
                    DirectoryInfo directoryInfo = Directory.CreateDirectory(directoryPathOfTestDirectory);
                    filePath =  Path.Combine(directoryInfo.FullName,"test.dat");
                    fileStream = File.OpenWrite(filePath);
                    pathIsValid = true;
                }
                catch (UnauthorizedAccessException accessEx)
                {
                    throw accessEx;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // The stream is closed before deleting, since an open file can't be deleted;
                    // the recursive delete removes the test folder.
                    if (fileStream != null)
                        fileStream.Close();

                    if (File.Exists(filePath))
                        File.Delete(filePath);

                    if (Directory.Exists(directoryPathOfTestDirectory))
                        Directory.Delete(directoryPathOfTestDirectory,true);
                }
                
                // Reached only when the write test finished without an exception, because any
                // exception is rethrown above.
                if (!pathIsValid)
                    return pathIsValid;
                

                //now test if the directory is empty or has folder that can be valid packages in it

                if (packageLibraryDirInfo.Exists && packageLibraryDirInfo.GetDirectories().Length == 0 && packageLibraryDirInfo.GetFiles().Length == 0)
                {
                    pathIsValid = true;
                }
                else if (packageLibraryDirInfo.Exists && packageLibraryDirInfo.GetFiles().Length != 0)
                {
                    pathIsValid = false;
                    DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                "Application Settings",
                                                "The specified package library is invalid. An file was found in the root path."
                                                + Environment.NewLine + "It have to contain only Container and Packages.");
                }
                else
                {
                    // Walks every subfolder at any depth, skipping those named SupportFiles, Files
                    // or AppDeployToolkit by exact, case-sensitive name match.
                    DirectoryInfo[] directories = packageLibraryDirInfo.GetDirectories("*", SearchOption.AllDirectories);
                    string[] excludeDirectories = { "SupportFiles", "Files", "AppDeployToolkit" };

                    foreach (DirectoryInfo directoryInfo in directories)
                    {
                        Boolean excludeDirectory = excludeDirectories.Contains(directoryInfo.Name);
                        if (excludeDirectory)
                            continue;

                        FileInfo[] files = directoryInfo.GetFiles();
                        FileInfo[] deployAppFiles = directoryInfo.GetFiles("Deploy-Application.*", SearchOption.TopDirectoryOnly);
                        Boolean deployAppFilesExist = deployAppFiles.Length != 0;

                        // Folders with no files, or without a Deploy-Application.* file in them,
                        // are passed over.
                        if (files.Length == 0 || !deployAppFilesExist)
                            continue;

                        if (!deployAppFilesExist)
                        {
                            String invalidPackageString = String.Format(Environment.NewLine + "The Package: {0} ({1}) is invalid." + Environment.NewLine, directoryInfo.Name, directoryInfo.FullName);
                            DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                                                "Application Settings",
                                                String.Format("The specified package library is invalid.{0} Please fix/delete the Package or select an other or empty Package Library Folder.", invalidPackageString));
                            pathIsValid = false;
                            break;
                        }
                    }
                }
                // true means the write test passed and no rejection was hit; false comes with a
                // dialog already shown.
                return pathIsValid;
            }
        }
    }
}
