/*
 * Holds the state and outcome of one package run for display, with every property raising a change
 * notification so a bound view follows the run. PackageExecuter creates one per package, sets
 * IsExecuting while the process runs and fills the remaining fields afterwards.
 */
using System;
using System.IO;

namespace PSADTPackageWizard.Model
{
    public class PackageExecutionResult : BaseModel
    {
        private Package _package;
        /// <summary>
        /// Set once the run has ended, whether it succeeded or failed; false before the run.
        /// </summary>
        private bool _completed;
        private bool _isExecuting;
        private bool _success;
        private Exception _error;
        /// <summary>
        /// Stays 0 when the process failed to start, because the exit code is read only when no
        /// error was recorded.
        /// </summary>
        private int _exitCode;
        private string _logfileContent;
        private string _resultMessage;
        /// <summary>
        /// Null unless the expected log file was found.
        /// </summary>
        private FileInfo _logfile;
        /// <summary>
        /// Taken just before the process is started.
        /// </summary>
        private DateTime _startDate;
        /// <summary>
        /// Left at zero when the run ended with an exception, because only the normal path stores
        /// the stopwatch time.
        /// </summary>
        private TimeSpan _duration;

        public Package Package
        {
            get
            {
                return _package;
            }
            set
            {
                _package = value;
                NotifyPropertyChanged("Package");
            }
        }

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

        public Exception Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                NotifyPropertyChanged("Error");
            }
        }

        public int ExitCode
        {
            get
            {
                return _exitCode;
            }
            set
            {
                _exitCode = value;
                NotifyPropertyChanged("ExitCode");
            }
        }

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

        public string ResultMessage
        {
            get
            {
                return _resultMessage;
            }
            set
            {
                _resultMessage = value;
                NotifyPropertyChanged("ResultMessage");
            }
        }

        public FileInfo Logfile
        {
            get
            {
                return _logfile;
            }
            set
            {
                _logfile = value;
                NotifyPropertyChanged("Logfile");
            }
        }

        public string LogfileContent
        {
            get
            {
                return _logfileContent;
            }
            set
            {
                _logfileContent = value;
                NotifyPropertyChanged("LogfileContent");
            }
        }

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

        public PackageExecutionResult(Package package)
        {
            this.Package = package;
        }
    }
}
