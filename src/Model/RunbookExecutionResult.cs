/*
 * Holds the outcome of one runbook run: overall completed and success flags, a start time, a
 * summed duration, and one PackageExecutionResult per package. RunbookExecuter sets the
 * single-value fields during Execute and replaces the per-package entries by index.
 */
using System;
using System.Collections.ObjectModel;

namespace PSADTPackageWizard.Model
{
    public class RunbookExecutionResult : BaseModel
    {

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

        /// <summary>
        /// Until a run finishes, Completed and Success keep their default false and StartDate stays
        /// DateTime.MinValue.
        /// </summary>
        private bool _completed;
        public bool Completed
        {
            get
            {
                return _completed;
            }
            set
            {
                _completed = value;
                NotifyPropertyChanged("Completed");
            }
        }

        private bool _success;
        public bool Success
        {
            get
            {
                return _success;
            }
            set
            {
                _success = value;
                NotifyPropertyChanged("Success");
            }
        }

        private TimeSpan _duration;
        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                NotifyPropertyChanged("Duration");
            }
        }

        private DateTime _startDate;
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
                NotifyPropertyChanged("StartDate");
            }
        }

        /// <summary>
        /// Entries follow the order of Runbook.Packages, so entry i describes package i.
        /// </summary>
        private ObservableCollection<PackageExecutionResult> _packageExecutionResults;
        public ObservableCollection<PackageExecutionResult> PackageExecutionResults
        {
            get
            {
                return _packageExecutionResults;
            }
            set
            {
                _packageExecutionResults = value;
                NotifyPropertyChanged("PackageExecutionResults");
            }
        }

        #endregion


        /// <summary>
        /// Pre-fills one untouched result per package so the list has the runbook's length before
        /// any run; a runbook with no packages gives an empty list. A null runbook throws
        /// NullReferenceException when Packages is read, after Runbook has already been assigned.
        /// </summary>
        public RunbookExecutionResult(Runbook runbook)
        {
            this.Runbook = runbook;
            PackageExecutionResults = new ObservableCollection<PackageExecutionResult>();
            for (int i = 0; i < runbook.Packages.Count; i++)
            {
                Package package = runbook.Packages[i];
                PackageExecutionResult result = new PackageExecutionResult(package);
                PackageExecutionResults.Add(result);
            }
        }

    }
}
