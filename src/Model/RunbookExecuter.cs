/*
 * Runs every package of a runbook in order through one PackageExecuter and collects the outcome in
 * a RunbookExecutionResult. SetRunbook must be called first: it creates the executer and a result
 * with one placeholder entry per package, and Execute then overwrites those entries by index.
 * Execute copies the deployment settings into the executer and raises PackageExecuting and
 * PackageExecuted around each package. It raises RunbookExecuted once the loop ends. IsExecuting
 * is true only while a single package runs, and ExecuteAsync runs the same loop on a task.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace PSADTPackageWizard.Model
{
    public class RunbookExecuter : BaseModel
    {


        #region Eventhandlers

        /// <summary>
        /// Raised before each package runs. The argument is a fresh result with IsExecuting set,
        /// not the object later stored in Result.
        /// </summary>
        public delegate void PackageExecutingEventHandler(object sender, PackageExecutionResult result);
        public event PackageExecutingEventHandler PackageExecuting;
        /// <summary>
        /// Raises the event synchronously on the thread running Execute. With no subscribers,
        /// nothing happens.
        /// </summary>
        private void OnPackageExecuting(PackageExecutionResult result)
        {
            if (PackageExecuting != null)
                PackageExecuting(this, result);
        }

        /// <summary>
        /// Raised after each package with the result taken from the PackageExecuter, the same
        /// object stored in Result.PackageExecutionResults.
        /// </summary>
        public delegate void PackageExecutedEventHandler(object sender, PackageExecutionResult result);
        public event PackageExecutedEventHandler PackageExecuted;
        private void OnPackageExecuted(PackageExecutionResult result)
        {
            if (PackageExecuted != null)
                PackageExecuted(this, result);
        }

        /// <summary>
        /// Raised once per Execute call, after all packages, with the aggregated Result. It is not
        /// raised when a package throws.
        /// </summary>
        public delegate void RunbookExecutedEventHandler(object sender, RunbookExecutionResult result);
        public event RunbookExecutedEventHandler RunbookExecuted;
        private void OnRunbookExecuted(RunbookExecutionResult result) { 
            if (RunbookExecuted != null)
                RunbookExecuted(this, result);
        }

        #endregion



        #region Properties

        private Runbook _runbook;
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

        private bool _isExecuting;
        public bool IsExecuting
        {
            get
            {
                return _isExecuting;
            }
            set
            {
                _isExecuting = value;
                NotifyPropertyChanged("IsExecuting");
            }
        }

        private string _deploymentType;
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

        private string _deployMode;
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

        private bool _useDeployApplicationExe;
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
        /// Created by SetRunbook. Execute dereferences it, so calling Execute before SetRunbook
        /// throws NullReferenceException.
        /// </summary>
        private PackageExecuter _packageExecuter;
        private RunbookExecutionResult _result;
        public RunbookExecutionResult Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
                NotifyPropertyChanged("Result");
            }
        }

        #endregion





        /// <summary>
        /// These defaults apply until a caller changes them: Install, Interactive, and no
        /// Deploy-Application executable.
        /// </summary>
        public RunbookExecuter()
        {
            this.DeploymentType = "Install";
            this.DeployMode = "Interactive";
            this.UseDeployApplicationExe = false;
            this.IsExecuting = false;
        }

        /// <summary>
        /// Replaces the executer and the result together, so the next Execute starts from
        /// placeholder entries for this runbook rather than from an earlier run.
        /// </summary>
        public void SetRunbook(Runbook runbook)
        {
            Runbook = runbook;
            _packageExecuter = new PackageExecuter();
            Result = new RunbookExecutionResult(runbook);
        }

        public void Execute()
        {
            // Settings are copied at the start of each run, so changes made during a run only take
            // effect on the next Execute.
            _packageExecuter.DeploymentType = this.DeploymentType;
            _packageExecuter.DeployMode = this.DeployMode;
            _packageExecuter.UseDeployApplicationExe = this.UseDeployApplicationExe;

            // Duration is the sum of the durations reported by each package, not the wall-clock
            // time since StartDate.
            Result.StartDate = DateTime.Now;
            Result.Duration = TimeSpan.Zero;
            // Both flags start true and are ANDed with every package's flags. An empty runbook
            // therefore ends with Completed and Success true and a zero duration.
            bool complete = true;
            bool success = true;

            for (int i = 0; i < Runbook.Packages.Count; i++)
            {
                Package package = Runbook.Packages[i];
                _packageExecuter.SetPackage(package);
                PackageExecutionResult result = new PackageExecutionResult(package);
                result.IsExecuting = true;
                OnPackageExecuting(result);

                this.IsExecuting = true;

                // On an exception the busy flag is cleared and the exception is rethrown. The
                // remaining packages don't run, RunbookExecuted isn't raised, and Result keeps its
                // Completed and Success values from before this run.
                try
                {
                    _packageExecuter.Execute();
                }
                catch
                {
                    this.IsExecuting = false;
                    throw;
                }
                result = _packageExecuter.Result;

                if (complete && !result.Completed)
                    complete = false;
                if (success && !result.Success)
                    success = false;
                Result.Duration += result.Duration;
                // Writes into the slot created by RunbookExecutionResult's constructor. A package
                // added to Runbook.Packages after SetRunbook has no slot, so the indexer throws
                // ArgumentOutOfRangeException.
                Result.PackageExecutionResults[i] = result;

                this.IsExecuting = false;

                OnPackageExecuted(result);
            }

            Result.Completed = complete;
            Result.Success = success;
            OnRunbookExecuted(Result);
        }

        /// <summary>
        /// Starts Execute through Task.Factory.StartNew. Events and property notifications are then
        /// raised on that task's thread, and an exception from a package surfaces through the
        /// returned Task.
        /// </summary>
        public Task ExecuteAsync()
        {
            return Task.Factory.StartNew(() => Execute());
        }

    }
}
