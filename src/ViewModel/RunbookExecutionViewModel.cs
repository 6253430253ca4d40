/*
 * Runs a runbook and shows per-package progress and results. A runbook arrives through the
 * ExecuteRunbook message, and assigning it builds an empty RunbookExecutionResult that the view
 * binds to. Executing copies the chosen deployment type, deploy mode and executable option into a
 * RunbookExecuter, subscribes to its events for the length of one run, and awaits it. Package
 * events replace entries in the result list on the UI scheduler captured at construction, and the
 * finish event shows a message box. The details popup is driven by a flag together with the
 * package result currently being shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PSADTPackageWizard.Model;
using System.Windows.Input;
using System.Windows;

namespace PSADTPackageWizard.ViewModel
{
    public class RunbookExecutionViewModel : BaseChildViewModel
    {
        // Public properties
        public string DeploymentType
        {
            get
            {
                return _deploymentType;
            }
            set
            {
                _deploymentType = value;
                NotifyPropertyChanged("DeploymentType");
            }
        }
        public string DeployMode
        {
            get
            {
                return _deployMode;
            }
            set
            {
                _deployMode = value;
                NotifyPropertyChanged("DeployMode");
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
                NotifyPropertyChanged("UseDeployApplicationExe");
            }
        }
        /// <summary>
        /// Fixed choice lists for the view; their setters raise no change notification, so
        /// replacing an array after binding does not refresh the view.
        /// </summary>
        public string[] DeploymentTypes
        {
            get
            {
                return _deploymentTypes;
            }
            set
            {
                _deploymentTypes = value;
            }
        }
        public string[] DeployModes
        {
            get
            {
                return _deployModes;
            }
            set
            {
                _deployModes = value;
            }
        }

        /// <summary>
        /// Every assignment, including the same runbook again, replaces RunbookExecutionResult with
        /// a fresh one built from the runbook, which discards the results of an earlier run.
        /// </summary>
        public Runbook Runbook
        {
            get
            {
                return _runbook;
            }
            set
            {
                _runbook = value;
                RunbookExecutionResult = new RunbookExecutionResult(_runbook);
                NotifyPropertyChanged("Runbook");
            }
        }
        public RunbookExecutionResult RunbookExecutionResult
        {
            get
            {
                return _runbookExecutionResult;
            }
            set
            {
                _runbookExecutionResult = value;
                NotifyPropertyChanged("RunbookExecutionResult");
            }
        }
        public PackageExecutionResult CurrentShowingPackageExecutionResult
        {
            get
            {
                return _currentShowingPackageExecutionResult;
            }
            set
            {
                _currentShowingPackageExecutionResult = value;
                NotifyPropertyChanged("CurrentShowingPackageExecutionResult");
            }
        }
        public bool ShowingPackageExecutionResultDetails
        {
            get
            {
                return _showingPackageExecutionResultDetails;
            }
            set
            {
                _showingPackageExecutionResultDetails = value;
                NotifyPropertyChanged("ShowingPackageExecutionResultDetails");
            }
        }

        public ICommand ExecuteRunbookCommand
        {
            get
            {
                return _executeRunbookCommand;
            }
            set
            {
                _executeRunbookCommand = value;
                NotifyPropertyChanged("ExecuteRunbookCommand");
            }
        }
        public ICommand EditRunbookCommand
        {
            get
            {
                return _editRunbookCommand;
            }
            set
            {
                _editRunbookCommand = value;
                NotifyPropertyChanged("EditRunbookCommand");
            }
        }

        public ICommand ShowPackageExecutionResultDetailsCommand
        {
            get
            {
                return _showPackageExecutionResultDetailsCommand;
            }
            set
            {
                _showPackageExecutionResultDetailsCommand = value;
                NotifyPropertyChanged("ShowPackageExecutionResultDetailsCommand");
            }
        }
        public ICommand CloseDetailsPopupCommand
        {
            get
            {
                return _closeDetailsPopupCommand;
            }
            set
            {
                _closeDetailsPopupCommand = value;
                NotifyPropertyChanged("CloseDetailsPopupCommand");
            }
        }

        // Private fields
        private Runbook _runbook;
        private RunbookExecuter _runbookExecuter;
        private string[] _deploymentTypes = { "Install", "Uninstall" };
        private string[] _deployModes = { "NonInteractive", "Interactive", "Silent"};

        private string _deploymentType;
        private string _deployMode;
        private bool _useDeployApplicationExe;

        private RunbookExecutionResult _runbookExecutionResult;
        private PackageExecutionResult _currentShowingPackageExecutionResult;
        private bool _showingPackageExecutionResultDetails;
        /// <summary>
        /// Scheduler for the thread that constructed this view model; the package event handlers
        /// queue their list updates on it.
        /// </summary>
        private TaskScheduler _taskScheduler;

        private ICommand _executeRunbookCommand;
        private ICommand _editRunbookCommand;
        private ICommand _showPackageExecutionResultDetailsCommand;
        private ICommand _closeDetailsPopupCommand;

        private MainWindowViewModel _mainViewModel;


        public RunbookExecutionViewModel(MainWindowViewModel mainViewModel) : base(mainViewModel)
        {
            mainViewModel.AddChildViewModel(this);
            _mainViewModel = mainViewModel;

            // Defaults are set through the properties so change notifications fire, and they match
            // the first entry of each choice list.
            DeploymentType = "Install";
            DeployMode = "NonInteractive";
            UseDeployApplicationExe = false;
            ShowingPackageExecutionResultDetails = false;

            // Subscribe to the Communicator
            // Get the newly selected Runbook from the Runbook Editor
            Communicator.Register(new ViewModelMessage(ViewModelMessages.ExecuteRunbook), (runbookObj) =>
            {
                // A non-Runbook payload sets Runbook to null, which disables execution; either way
                // the setter rebuilds the result.
                Runbook = runbookObj as Runbook;
            });

            _runbookExecuter = new RunbookExecuter();
            ExecuteRunbookCommand = new DelegateCommand((param) => OnExecuteRunbookCommand(), (param) => OnCanExecuteRunbookCommand());
            EditRunbookCommand = new DelegateCommand((param) => OnEditRunbookCommand(), (param) => OnCanEditRunbookCommand());
            ShowPackageExecutionResultDetailsCommand = new DelegateCommand((param) => OnShowPackageExecutionResultDetailsCommand(param));
            CloseDetailsPopupCommand = new DelegateCommand((param) => OnCloseDetailsPopupCommand());
            // FromCurrentSynchronizationContext throws if the current thread has no
            // synchronization context, so this view model has to be constructed on the UI thread.
            _taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        /// <summary>
        /// Returns false while _runbookExecuter reports IsExecuting, in addition to the checks for
        /// a missing runbook and an empty runbook.
        /// </summary>
        private bool OnCanExecuteRunbookCommand()
        {
            if (Runbook == null)
                return false;
            if (_runbookExecuter.IsExecuting)
                return false;
            if (Runbook.Packages.Count <= 0)
                return false;
            return true;
        }        

        /// <summary>
        /// Rebuilds the result first, so rows from an earlier run are cleared before new events
        /// arrive, and reads the deployment options at the moment the command runs. The three
        /// handlers are attached for this run only and detached after the await. Without the
        /// detaching, every later run would add another subscription, and each event would be
        /// handled once more for every earlier run.
        /// </summary>
        private async void OnExecuteRunbookCommand()
        {
            RunbookExecutionResult = new RunbookExecutionResult(Runbook);

            _runbookExecuter.DeploymentType = DeploymentType;
            _runbookExecuter.DeployMode = DeployMode;
            _runbookExecuter.UseDeployApplicationExe = UseDeployApplicationExe;
            _runbookExecuter.SetRunbook(Runbook);

            // Subscribe to these events so we can update GUI while the Runbook executes.
            _runbookExecuter.PackageExecuting += RunbookExecuter_PackageExecuting;
            _runbookExecuter.RunbookExecuted += RunbookExecuter_RunbookExecuted;
            _runbookExecuter.PackageExecuted += RunbookExecuter_PackageExecuted;

            // Excute the Runbook
            await _runbookExecuter.ExecuteAsync();

            // Unsubscribe to these events
            _runbookExecuter.PackageExecuting -= RunbookExecuter_PackageExecuting;
            _runbookExecuter.RunbookExecuted -= RunbookExecuter_RunbookExecuted;
            _runbookExecuter.PackageExecuted -= RunbookExecuter_PackageExecuted;
        }
        /// <summary>
        /// The body runs on the captured UI scheduler, so the result list is changed only on that
        /// thread even if the executer raises the event elsewhere. The entry is found by comparing
        /// Package with == across the whole list, so with duplicates the last match wins: for
        /// packages A, B, A, a result for A replaces index 2. The incoming result must belong to a
        /// package of the runbook that built RunbookExecutionResult.
        /// </summary>
        private async void RunbookExecuter_PackageExecuting(object sender, PackageExecutionResult result)
        {
            await Task.Factory.StartNew(() =>
            {
                int resultIndex = -1;
                for (int i = 0; i < RunbookExecutionResult.PackageExecutionResults.Count; i++)
                {
                    var packageResult = RunbookExecutionResult.PackageExecutionResults[i];
                    if (packageResult.Package == result.Package)
                    {
                        resultIndex = i;
                    }
                }

                RunbookExecutionResult.PackageExecutionResults[resultIndex] = result;
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, _taskScheduler);
        }
        /// <summary>
        /// Uses the same lookup and replacement as PackageExecuting, so the finished result
        /// overwrites that package's in-progress entry in place.
        /// </summary>
        private async void RunbookExecuter_PackageExecuted(object sender, PackageExecutionResult result)
        {
            await Task.Factory.StartNew(() =>
            {
                int resultIndex = -1;
                for (int i = 0; i < RunbookExecutionResult.PackageExecutionResults.Count; i++)
                {
                    var packageResult = RunbookExecutionResult.PackageExecutionResults[i];
                    if (packageResult.Package == result.Package)
                    {
                        resultIndex = i;
                    }
                }

                RunbookExecutionResult.PackageExecutionResults[resultIndex] = result;
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, _taskScheduler);
        }
        /// <summary>
        /// Unlike the package handlers, this handler is not routed through the UI scheduler and
        /// runs on whatever thread raises RunbookExecuted. The name comes from the Runbook
        /// property, and the duration is shown as total seconds, so a run of 1 minute 5.5 seconds
        /// reads "in 65.5".
        /// </summary>
        private void RunbookExecuter_RunbookExecuted(object sender, RunbookExecutionResult result)
        {
            if (result.Success)
            {
                System.Windows.Forms.MessageBox.Show(String.Format("The Runbook {0} was successfully executed in {1}", Runbook.Name, result.Duration.TotalSeconds));
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(String.Format("The Runbook {0} was not successfully executed in {1}", Runbook.Name, result.Duration.TotalSeconds));
            }
        }

        /// <summary>
        /// A null parameter is ignored. An object of another type still opens the popup, with
        /// CurrentShowingPackageExecutionResult set to null by the as-cast.
        /// </summary>
        private void OnShowPackageExecutionResultDetailsCommand(object packageExecutionResultObj)
        {
            if (packageExecutionResultObj == null)
                return;

            CurrentShowingPackageExecutionResult = packageExecutionResultObj as PackageExecutionResult;
            ShowingPackageExecutionResultDetails = true;
        }
        /// <summary>
        /// Hides the popup before clearing its result, which is the reverse of the order used to
        /// open it.
        /// </summary>
        private void OnCloseDetailsPopupCommand()
        {
            ShowingPackageExecutionResultDetails = false;
            CurrentShowingPackageExecutionResult = null;
        }

        /// <summary>
        /// Editing is allowed whenever no run is in progress, even when no runbook is loaded.
        /// </summary>
        private bool OnCanEditRunbookCommand()
        {
            return (!_runbookExecuter.IsExecuting);
        }
        private void OnEditRunbookCommand()
        {
            // Sends the current runbook, which can be null, to whoever registered for
            // ShowRunbookEditor.
            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.ShowRunbookEditor), Runbook);
        }
    }
}
