/*
 * Backs the runbook editor: it receives a runbook through Communicator messages, lets the user
 * remove packages, and broadcasts save, cancel or show-execution messages that carry the same
 * runbook object. The AddRunbook and EditRunbook messages differ only in the IsEditing flag they
 * set, and that flag drives both Title and whether execution can be shown. The package library
 * container arrives by its own message and is kept for binding. Commands are created once in the
 * constructor, after the subscriptions, and their can-execute checks read the current Runbook each
 * time they are queried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PSADTPackageWizard.Model;
using System.Windows;
using System.Windows.Input;

namespace PSADTPackageWizard.ViewModel
{
    public class RunbookEditorViewModel : BaseChildViewModel
    {
        // Public properties
        public MainWindowViewModel MainViewModel { get; set; }
        public Runbook Runbook
        {
            get
            {
                return _runbook;
            }
            set
            {
                _runbook = value;
                NotifyPropertyChanged("Runbook");
            }
        }
        public PackageContainer PackageLibraryContainer
        {
            get
            {
                return _packageLibraryContainer;
            }
            set
            {
                _packageLibraryContainer = value;
                NotifyPropertyChanged("PackageLibraryContainer");
            }
        }
        public Package SelectedPackage
        {
            get
            {
                return _selectedPackage;
            }
            set
            {
                _selectedPackage = value;
                NotifyPropertyChanged("SelectedPackage");
            }
        }
        public PackageContainer SelectedPackageContainer
        {
            get
            {
                return _selectedPackageContainer;
            }
            set
            {
                _selectedPackageContainer = value;
                NotifyPropertyChanged("SelectedPackageContainer");
            }
        }
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }
        /// <summary>
        /// Title is updated before IsEditing is announced, so listeners to the IsEditing
        /// notification already see the matching title.
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                _isEditing = value;
                if (_isEditing)
                    Title = String.Format("Edit Runbook");
                else
                    Title = String.Format("New Runbook");
                NotifyPropertyChanged("IsEditing");
            }
        }

        public ICommand RemovePackageCommand
        {
            get
            {
                return _removePackageCommand;
            }
            set
            {
                _removePackageCommand = value;
                NotifyPropertyChanged("RemovePackageCommand");
            }
        }
        public ICommand SaveRunbookCommand
        {
            get
            {
                return _saveRunbookCommand;
            }
            set
            {
                _saveRunbookCommand = value;
                NotifyPropertyChanged("SaveRunbookCommand");
            }
        }
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
            set
            {
                _cancelCommand = value;
                NotifyPropertyChanged("CancelCommand");
            }
        }
        public ICommand ShowRunbookExecutionCommand
        {
            get
            {
                return _showRunbookExecutionCommand;
            }
            set
            {
                _showRunbookExecutionCommand = value;
                NotifyPropertyChanged("ShowRunbookExecutionCommand");
            }
        }

        // Private fields
        private Runbook _runbook;
        private PackageContainer _packageLibraryContainer;
        private Package _selectedPackage;
        private PackageContainer _selectedPackageContainer;
        private string _title;
        private bool _isEditing;

        private ICommand _removePackageCommand;
        private ICommand _saveRunbookCommand;
        private ICommand _cancelCommand;
        private ICommand _showRunbookExecutionCommand;

        public RunbookEditorViewModel(MainWindowViewModel mainViewModel) : base(mainViewModel)
        {
            mainViewModel.AddChildViewModel(this);
            MainViewModel = mainViewModel;

            // Subscribe to the Communicator
            // The package library has been loaded so we have a package library to work with. 
            Communicator.Register(new ViewModelMessage(ViewModelMessages.PackageLibraryLoaded), (packageContainer) =>
            {
                // A payload that is not a PackageContainer becomes null through the as-cast rather
                // than throwing.
                PackageLibraryContainer = packageContainer as PackageContainer;
            });

            Communicator.Register(new ViewModelMessage(ViewModelMessages.AddRunbook), (runbookObj) =>
            {
                // IsEditing is set before Runbook, so the title already reads "New Runbook" when
                // the Runbook change is announced. A non-Runbook payload leaves Runbook null,
                // which disables Save and show-execution.
                IsEditing = false;
                Runbook = runbookObj as Runbook;
            });
            Communicator.Register(new ViewModelMessage(ViewModelMessages.EditRunbook), (runbookObj) =>
            {
                // A runbook delivered by AddRunbook has IsEditing false, so only this path enables
                // ShowRunbookExecutionCommand for a runbook.
                IsEditing = true;
                Runbook = runbookObj as Runbook;
            });

            // Initialize commands
            InitCommand();
        }

        private void InitCommand()
        {
            // The command parameter is the package to remove; it is cast with as, so a non-Package
            // argument is passed on as null.
            RemovePackageCommand = new DelegateCommand((param) => OnRemovePackageCommand(param));
            SaveRunbookCommand = new DelegateCommand((param) => OnSaveRunbookCommand(), (param) => OnCanSaveRunbookCommand());
            CancelCommand = new DelegateCommand((param) => OnCancelCommand());
            // Save and the execution command have can-execute checks; Cancel is always enabled.
            ShowRunbookExecutionCommand = new DelegateCommand((param) => OnShowRunbookExecutionCommand(), (param) => OnCanShowRunbookExecution());
        }

        private void OnRemovePackageCommand(object packageObj)
        {
            Runbook.Packages.Remove(packageObj as Package);
        }
        /// <summary>
        /// Save is enabled only when a runbook is loaded, its name is non-empty and it has at least
        /// one package; a name made only of spaces counts as non-empty.
        /// </summary>
        private bool OnCanSaveRunbookCommand()
        {
            if (Runbook == null)
                return false;
            if (Runbook.Name == null || Runbook.Name == "")
                return false;
            if (Runbook.Packages.Count <= 0)
                return false;

            return true;
        }
        /// <summary>
        /// Subscribers receive the same Runbook instance that was just saved, not a copy made here.
        /// </summary>
        private void OnSaveRunbookCommand()
        {
            Runbook.Save();
            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.EditingRunbookSaved), Runbook);
        }
        /// <summary>
        /// Load runs on the runbook before EditingRunbookCanceled is sent, so subscribers get the
        /// object in its state after Load.
        /// </summary>
        private void OnCancelCommand()
        {
            Runbook.Load();
            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.EditingRunbookCanceled), Runbook);
        }

        /// <summary>
        /// For example, a runbook with three packages that arrived through AddRunbook stays
        /// disabled because IsEditing is false, while the same runbook arriving through EditRunbook
        /// is enabled.
        /// </summary>
        private bool OnCanShowRunbookExecution()
        {
            return (Runbook != null && IsEditing && Runbook.Packages.Count > 0);
        }

        /// <summary>
        /// Only announces the request with the runbook; switching to the execution view is left to
        /// whoever registered for ShowRunbookExecution.
        /// </summary>
        private void OnShowRunbookExecutionCommand()
        {
            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.ShowRunbookExecution), Runbook);
        }
    }
}
