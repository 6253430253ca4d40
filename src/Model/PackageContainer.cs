/*
 * Represents a directory that groups packages and nested containers for a tree view. Children
 * merges the sub-container and package collections into one CompositeCollection, sub-containers
 * first, so a hierarchical binding can show both kinds under one node. The Directory setter keeps
 * Name in step with the folder name, and Identity is created lazily from Directory the first time
 * it is read.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Data;

namespace PSADTPackageWizard.Model
{
    public class PackageContainer : BaseModel
    {
        #region Fields
        private FilesystemEntityID _id;
        private string _name;
        private DirectoryInfo _directory;
        private PackageContainer _parentContainer;
        private ObservableCollection<Package> _packages;
        private ObservableCollection<PackageContainer> _packageContainers;
        /// <summary>
        /// Wraps the collection instances assigned in the constructor, so replacing
        /// PackageContainers or Packages later through their setters does not change what Children
        /// shows.
        /// </summary>
        private ICollection _children;
        #endregion Fields

        #region Properties

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                this.NotifyPropertyChanged("Name");
            }
        }

        public DirectoryInfo Directory
        {
            get
            {
                return _directory;
            }
            set
            {
                _directory = value;
                // Assigning null throws here, because the name is read from the new directory.
                Name = _directory.Name;
                this.NotifyPropertyChanged("Directory");
            }
        }

        public ICollection Children
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;
                this.NotifyPropertyChanged("Children");
            }
        }

        public ObservableCollection<PackageContainer> PackageContainers
        {
            get
            {
                return _packageContainers;
            }
            set
            {
                _packageContainers = value;
                this.NotifyPropertyChanged("PackageContainers");
            }
        }

        public ObservableCollection<Package> Packages
        {
            get
            {
                return _packages;
            }
            set
            {
                _packages = value;
                this.NotifyPropertyChanged("Packages");
            }
        }

        public FilesystemEntityID Identity
        {
            get
            {
                // The first read pairs a new GUID with Directory's path, so Directory must be set
                // by then; the value is kept until replaced.
                if (_id == null)
                    _id = new FilesystemEntityID(Guid.NewGuid(), Directory.FullName);

                return _id;
            }

            set
            {
                this._id = value;
            }
        }

        public PackageContainer ParentContainer
        {
            get
            {
                return _parentContainer;
            }
            set
            {
                this._parentContainer = value;
                this.NotifyPropertyChanged("ParentContainer");
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Leaves Directory null, so Identity cannot be read until Directory is assigned.
        /// </summary>
        public PackageContainer()
        {
            PackageContainers = new ObservableCollection<PackageContainer>();
            Packages = new ObservableCollection<Package>();
            Children = new CompositeCollection
            {
                new CollectionContainer() { Collection = PackageContainers },
                new CollectionContainer()
                {
                    Collection = Packages
                },
            };
        }

        public PackageContainer(string directoryPath)
        {
            PackageContainers = new ObservableCollection<PackageContainer>();
            Packages = new ObservableCollection<Package>();
            Children = new CompositeCollection
            {
                new CollectionContainer() { Collection = PackageContainers },
                new CollectionContainer()
                {
                    Collection = Packages
                },
            };
            Init(directoryPath);
        }

        public PackageContainer(DirectoryInfo directory)
        {
            PackageContainers = new ObservableCollection<PackageContainer>();
            Packages = new ObservableCollection<Package>();
            Children = new CompositeCollection
            {
                new CollectionContainer() { Collection = PackageContainers },
                new CollectionContainer()
                {
                    Collection = Packages
                },
            };
            Init(directory);
        }
        #endregion Constructors

        #region Methods

        public void Init(string directoryPath)
        {
            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            // The Directory setter sets Name again, so both end up as the directory's name.
            Name = directory.Name;
            Directory = directory;
        }

        public void Init(DirectoryInfo directory)
        {
            // Goes through the path, so a new DirectoryInfo is built instead of keeping the passed
            // instance.
            Init(directory.FullName);
        }

        public void Delete()
        {
            // Deletes recursively; a missing directory is skipped without error.
            if (Directory.Exists)
                Directory.Delete(true);
        }

        #endregion Methods

    }//end class

}//end namespace
