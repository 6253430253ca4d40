/*
 * Exposes file and folder pickers as bindable commands. Each command creates a new FileService;
 * the three file commands pass it the current Extension and Filter. The chosen FileInfo, FileInfo
 * array or DirectoryInfo, plus the matching name, are copied back into properties that raise
 * PropertyChanged. Callers set Extension and Filter before running a file command, and results
 * stay in the properties until a later command overwrites them. No CanExecute predicate is given,
 * so every command is always enabled.
 */
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Win32;
using PSADTPackageWizard.Model;

namespace PSADTPackageWizard.ViewModel
{
    public class FileDialogViewModel : BaseViewModel
    {
        public FileDialogViewModel()
        {
            // The parameter passed by a binding is ignored; each command acts only on this
            // instance's properties.
            SelectFileToOpenCommand = new DelegateCommand((object param) => this.SelectFileToOpen());
            SelectFilesToOpenCommand = new DelegateCommand((object param) => this.SelectFilesToOpen());
            SelectFileToSaveCommand = new DelegateCommand((object param) => this.SelectFileToSave());
            SelectDirectoryToOpenCommand = new DelegateCommand((object param) => this.SelectDirectoryToOpen());
            SelectNetworkDirectoryToOpenCommand = new DelegateCommand((object param) => this.SelectNetworkDirectoryToOpen());
        }

        #region Properties

        private string extension;
        /// <summary>
        /// Passed together with Filter to the open and save file pickers; the directory commands do
        /// not use it.
        /// </summary>
        public string Extension
        {
            get { return extension; }
            set
            {
                extension = value;
                this.NotifyPropertyChanged("Extension");
            }
        }

        /// <summary>
        /// Filter used by the file dialog.
        /// </summary>
        private string filter;
        public string Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                this.NotifyPropertyChanged("Filter");
            }
        }

        /// <summary>
        /// Set from FileService.FileName right after File is assigned, so listeners of File are
        /// notified before the name changes.
        /// </summary>
        private string fileName;
        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                this.NotifyPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Multi-select counterpart of FileName, filled only by SelectFilesToOpen.
        /// </summary>
        private string[] fileNames;
        public string[] FileNames
        {
            get { return fileNames; }
            set
            {
                fileNames = value;
                this.NotifyPropertyChanged("FileNames");
            }
        }

        private FileInfo _file;
        public FileInfo File
        {
            get { return _file; }
            set
            {
                _file = value;
                this.NotifyPropertyChanged("File");
            }
        }

        private FileInfo[] _files;
        public FileInfo[] Files
        {
            get { return _files; }
            set
            {
                _files = value;
                this.NotifyPropertyChanged("Files");
            }
        }

        /// <summary>
        /// Shared by both directory commands; the value from whichever ran last is kept, as is the
        /// case for Directory.
        /// </summary>
        private string _directoryName;
        public string DirectoryName
        {
            get { return _directoryName; }
            set
            {
                _directoryName = value;
                this.NotifyPropertyChanged("DirectoryName");
            }
        }

        private DirectoryInfo _directory;
        public DirectoryInfo Directory
        {
            get { return _directory; }
            set
            {
                _directory = value;
                this.NotifyPropertyChanged("Directory");
            }
        }

        #endregion Properties

        #region Commands

        public ICommand SelectFileToSaveCommand { get; set; }
        public ICommand SelectFileToOpenCommand { get; set; }
        public ICommand SelectFilesToOpenCommand { get; set; }
        public ICommand SelectDirectoryToOpenCommand { get; set; }
        public ICommand SelectNetworkDirectoryToOpenCommand { get; set; }

        #region Private Methods

        private void SelectFileToOpen()
        {
            // A fresh FileService on every call means no selection state carries over between
            // commands; its FileName is read only after the select call returns.
            FileService fileService = new FileService();
            this.File = fileService.SelectFileToOpen(this.Extension, this.Filter);
            this.FileName = fileService.FileName;
        }

        private void SelectFilesToOpen()
        {
            FileService fileService = new FileService();
            this.Files = fileService.SelectFilesToOpen(this.Extension, this.Filter);
            this.FileNames = fileService.FileNames;
        }

        private void SelectFileToSave()
        {
            FileService fileService = new FileService();
            this.File = fileService.SelectFileToSave(this.Extension, this.Filter);
            this.FileName = fileService.FileName;
        }

        private void SelectDirectoryToOpen()
        {
            FileService fileService = new FileService();
            this.Directory = fileService.SelectDirectoryToOpen();
            this.DirectoryName = fileService.DirectoryName;
        }

        /// <summary>
        /// Same flow as SelectDirectoryToOpen but through the network directory picker; both write
        /// Directory and DirectoryName.
        /// </summary>
        private void SelectNetworkDirectoryToOpen()
        {
            FileService fileService = new FileService();
            this.Directory = fileService.SelectNetworkDirectoryToOpen();
            this.DirectoryName = fileService.DirectoryName;
        }

        #endregion Private Methods

        #endregion Commands
    }
}
