/*
 * Models a tree of runbook containers and runbooks persisted as XML elements. A container built
 * from an element takes its name from the Name attribute. On Load it recursively builds child
 * containers from its RunbookContainers element and runbooks from its Runbooks element, and each
 * runbook lists packages from the Path attributes of its child elements. AddContainer and
 * AddRunbook link children to their parent and also append them to two static lists shared by
 * every container, which the Remove methods shrink again. Runbook.Save writes name, description
 * and package paths back into its element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace PSADTPackageWizard.Model
{
    public class Runbook : BaseModel
    {
        private string _name;
        public string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
                this.NotifyPropertyChanged("Name");
            }
        }

        private string _description;
        public string Description
        {
            get { return this._description; }
            set
            {
                this._description = value;
                this.NotifyPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Source for Load and target for Save. The XmlElement constructor assigns the field
        /// directly, while setting the property also notifies; Save needs it set and owned by a
        /// document.
        /// </summary>
        private XmlElement _xmlElement;
        public XmlElement XmlElement
        {
            get { return this._xmlElement; }
            set
            {
                this._xmlElement = value;
                this.NotifyPropertyChanged("XmlElement");
            }
        }

        private ObservableCollection<Package> _packages;
        public ObservableCollection<Package> Packages
        {
            get { return this._packages; }
            set
            {
                this._packages = value;
                this.NotifyPropertyChanged("Packages");
            }
        }

        /// <summary>
        /// Set by RunbookContainer.AddRunbook; Save uses it to attach an element that has no parent
        /// yet.
        /// </summary>
        private RunbookContainer _container;
        public RunbookContainer Container
        {
            get { return this._container; }
            set
            {
                this._container = value;
                this.NotifyPropertyChanged("Container");
            }
        }

        /// <summary>
        /// Leaves XmlElement null, so Load and Save throw NullReferenceException until one is
        /// assigned.
        /// </summary>
        public Runbook()
        {
            this.Name = "";
            this.Description = "";
            this.Packages = new ObservableCollection<Package>();
        }
        public Runbook(string name, string description)
        {
            this.Name = name;
            this.Description = description;
            this.Packages = new ObservableCollection<Package>();
        }

        /// <summary>
        /// Reads only name and description; packages stay empty until Load is called, as
        /// LoadRunbooks does right after AddRunbook.
        /// </summary>
        public Runbook(XmlElement runbookXmlElement)
        {
            this.Name = (runbookXmlElement.HasAttribute("Name")) ? runbookXmlElement.Attributes["Name"].Value : string.Empty;
            this.Description = (runbookXmlElement.HasAttribute("Description")) ? runbookXmlElement.Attributes["Description"].Value : string.Empty;
            this._xmlElement = runbookXmlElement;
            this.Packages = new ObservableCollection<Package>();
        }

        /// <summary>
        /// Every child node of the element must carry a Path attribute naming an existing
        /// directory. Packages is reset to empty before the loop and filled only after all paths
        /// check out, so a missing path leaves the runbook with no packages rather than a partial
        /// list.
        /// </summary>
        public void Load()
        {
            this.Name = (this._xmlElement.HasAttribute("Name")) ? this._xmlElement.Attributes["Name"].Value : string.Empty;
            this.Description = (this._xmlElement.HasAttribute("Description")) ? this._xmlElement.Attributes["Description"].Value : string.Empty;
            this.Packages = new ObservableCollection<Package>();

            List<Package> loadedPackages = new List<Package>();

            foreach (XmlNode node in this._xmlElement.ChildNodes)
            {
                string packagePath = node.Attributes["Path"].Value;
                if (!Directory.Exists(packagePath)) throw new Exception("Loading package from runbook failed. The package path doesn't exist anymore!");

                Package package = new Package(packagePath);
                FilesystemPackageReader.ReadPackageName(package);
                loadedPackages.Add(package);
            }

            foreach (Package package in loadedPackages)
            {
                this.Packages.Add(package);
            }

        }

        /// <summary>
        /// RemoveAll clears attributes as well as children, so Name and Description are written
        /// back first. Then one Package element per package is appended, in Packages order, holding
        /// the directory's full path.
        /// </summary>
        public void Save()
        {
            XmlElement.RemoveAll();
            XmlElement.SetAttribute("Name", this.Name);
            XmlElement.SetAttribute("Description", this.Description);
            foreach (Package package in this.Packages)
            {
                XmlElement packageElement = this.XmlElement.OwnerDocument.CreateElement("Package");
                packageElement.SetAttribute("Path", package.Directory.FullName);
                this.XmlElement.AppendChild(packageElement);
            }

            // A runbook created in memory has an element with no parent. It is appended under the
            // container's Runbooks child, which must exist, and registered with the container.
            if (this.XmlElement.ParentNode == null && this.Container != null)
            {
                this.Container.XmlElement.SelectSingleNode("Runbooks").AppendChild(this.XmlElement);
                // A runbook that AddRunbook already listed is not added a second time.
                if (!this.Container.Runbooks.Contains(this)) this.Container.AddRunbook(this);
            }
        }

        /// <summary>
        /// Changes only the in-memory list; the XML reflects it after the next Save.
        /// </summary>
        public void AddPackage(Package package)
        {
            this.Packages.Add(package);
        }
        public void RemovePackage(Package package)
        {
            this.Packages.Remove(package);
        }

    }


    public class RunbookContainer : BaseModel
    {
        /// <summary>
        /// Each assignment is copied to the Name attribute when an element is attached, keeping the
        /// XML in step with edits.
        /// </summary>
        private string _name;
        public string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
                this.NotifyPropertyChanged("Name");
                if (this._xmlElement != null)
                    this._xmlElement.SetAttribute("Name", this._name);
            }
        }

        private XmlElement _xmlElement;
        /// <summary>
        /// Assigning an element pulls its Name attribute into Name, whose setter writes the same
        /// value back. The element must have a Name attribute, or this throws
        /// NullReferenceException.
        /// </summary>
        public XmlElement XmlElement
        {
            get { return this._xmlElement; }
            set
            {
                this._xmlElement = value;
                this.NotifyPropertyChanged("XmlElement");
                if (this._xmlElement != null)
                    this.Name = this._xmlElement.Attributes["Name"].Value.ToString();
            }
        }

        private RunbookContainer _parentContainer;
        public RunbookContainer ParentContainer
        {
            get { return this._parentContainer; }
            set
            {
                this._parentContainer = value;
                this.NotifyPropertyChanged("ParentContainer");
            }
        }

        /// <summary>
        /// Static and shared by every container in the process. The first constructor to run
        /// creates it; AddContainer appends to it and RemoveContainer shrinks it. It lists
        /// containers flat, so a root appears only if it was itself passed to AddContainer.
        /// </summary>
        private static ObservableCollection<RunbookContainer> _allRunbookContainer;
        public static ObservableCollection<RunbookContainer> AllRunbookContainer
        {
            get { return RunbookContainer._allRunbookContainer; }
            set { RunbookContainer._allRunbookContainer = value; }
        }
        /// <summary>
        /// Flat list of every runbook registered through any container's AddRunbook.
        /// </summary>
        private static ObservableCollection<Runbook> _allRunbooks;
        public static ObservableCollection<Runbook> AllRunbooks
        {
            get { return RunbookContainer._allRunbooks; }
            set { RunbookContainer._allRunbooks = value; }
        }

        private ObservableCollection<RunbookContainer> _runbookContainers;
        public ObservableCollection<RunbookContainer> RunbookContainers
        {
            get { return this._runbookContainers; }
            set
            {
                this._runbookContainers = value;
                this.NotifyPropertyChanged("RunbookContainers");
            }
        }

        private ObservableCollection<Runbook> _runbooks;
        public ObservableCollection<Runbook> Runbooks
        {
            get { return this._runbooks; }
            set
            {
                this._runbooks = value;
                this.NotifyPropertyChanged("Runbooks");
            }
        }

        /// <summary>
        /// A WPF CompositeCollection listing child containers first and runbooks second, for
        /// hierarchical display. It wraps the collection objects present at construction, so
        /// assigning new RunbookContainers or Runbooks later leaves Children showing the old ones.
        /// </summary>
        private System.Collections.ICollection _children;
        public System.Collections.ICollection Children
        {
            get { return this._children; }
            set
            {
                this._children = value;
                this.NotifyPropertyChanged("Children");
            }
        }

        /// <summary>
        /// A container counts as root until AddContainer gives it a parent.
        /// </summary>
        public bool IsRoot
        {
            get { return this.ParentContainer == null; }
        }

        /// <summary>
        /// Has no element, so Load would throw. The static lists are created here if no other
        /// container has created them yet.
        /// </summary>
        public RunbookContainer()
        {
            this.Name = "";
            this.RunbookContainers = new ObservableCollection<RunbookContainer>();
            this.Runbooks = new ObservableCollection<Runbook>();
            this.Children = new System.Windows.Data.CompositeCollection
            {
                new System.Windows.Data.CollectionContainer {Collection = RunbookContainers},
                new System.Windows.Data.CollectionContainer {Collection = Runbooks}
            };
            if (RunbookContainer.AllRunbookContainer == null) RunbookContainer.AllRunbookContainer = new ObservableCollection<RunbookContainer>();
            if (RunbookContainer.AllRunbooks == null) RunbookContainer.AllRunbooks = new ObservableCollection<Runbook>();
        }

        public RunbookContainer(string name)
        {
            this.Name = name;
            this.RunbookContainers = new ObservableCollection<RunbookContainer>();
            this.Runbooks = new ObservableCollection<Runbook>();
            this.Children = new System.Windows.Data.CompositeCollection
            {
                new System.Windows.Data.CollectionContainer {Collection = RunbookContainers},
                new System.Windows.Data.CollectionContainer {Collection = Runbooks}
            };
            if (RunbookContainer.AllRunbookContainer == null) RunbookContainer.AllRunbookContainer = new ObservableCollection<RunbookContainer>();
            if (RunbookContainer.AllRunbooks == null) RunbookContainer.AllRunbooks = new ObservableCollection<Runbook>();
        }

        /// <summary>
        /// Sets the element first, so Name comes from its Name attribute; the child collections
        /// stay empty until Load.
        /// </summary>
        public RunbookContainer(XmlElement containerXmlElement)
        {
            this.XmlElement = containerXmlElement;
            this.RunbookContainers = new ObservableCollection<RunbookContainer>();
            this.Runbooks = new ObservableCollection<Runbook>();
            this.Children = new System.Windows.Data.CompositeCollection
            {
                new System.Windows.Data.CollectionContainer {Collection = RunbookContainers},
                new System.Windows.Data.CollectionContainer {Collection = Runbooks}
            };
            if (RunbookContainer.AllRunbookContainer == null) RunbookContainer.AllRunbookContainer = new ObservableCollection<RunbookContainer>();
            if (RunbookContainer.AllRunbooks == null) RunbookContainer.AllRunbooks = new ObservableCollection<Runbook>();
        }

        /// <summary>
        /// Builds the subtree depth first, containers before runbooks. Each child is registered
        /// before its own Load. For a root holding container A (which holds A1) and runbook R,
        /// AllRunbookContainer receives A then A1, and R is registered after everything under A.
        /// </summary>
        public void Load()
        {

            LoadContainers();
            LoadRunbooks();

        }

        private void LoadContainers()
        {
            // The element must have a RunbookContainers child whose children are all elements;
            // otherwise a null reaches a member access and NullReferenceException is thrown.
            XmlElement runbookContainersElement = this.XmlElement.SelectSingleNode("RunbookContainers") as XmlElement;
            foreach (XmlNode node in runbookContainersElement.ChildNodes)
            {
                RunbookContainer container = new RunbookContainer(node as XmlElement);
                this.AddContainer(container);
                container.Load();
            }
        }
   
        private void LoadRunbooks()
        {
            XmlElement runbooksElement = this.XmlElement.SelectSingleNode("Runbooks") as XmlElement;
            foreach (XmlNode node in runbooksElement.ChildNodes)
            {
                // The runbook is registered before Load. A package path that no longer exists
                // therefore throws after the runbook is already listed in this container and in
                // AllRunbooks.
                Runbook runbook = new Runbook(node as XmlElement);
                this.AddRunbook(runbook);
                runbook.Load();
            }
        }

        /// <summary>
        /// Sets the parent and appends to both the local and the static list; nothing checks for
        /// duplicates or touches the XML.
        /// </summary>
        public void AddContainer(RunbookContainer container)
        {
            container.ParentContainer = this;
            this.RunbookContainers.Add(container);
            RunbookContainer.AllRunbookContainer.Add(container);
        }

        /// <summary>
        /// Links the runbook back to this container, then appends it to both lists without a
        /// duplicate check; Runbook.Save checks Contains before calling here.
        /// </summary>
        public void AddRunbook(Runbook runbook)
        {
            if (runbook.Container != this) runbook.Container = this;
            this.Runbooks.Add(runbook);
            RunbookContainer.AllRunbooks.Add(runbook);
        }


        /// <summary>
        /// Only the two list entries change: the removed container keeps its ParentContainer, its
        /// descendants stay in the static lists, and its XML element stays in place.
        /// </summary>
        public void RemoveContainer(RunbookContainer container)
        {
            this.RunbookContainers.Remove(container);
            RunbookContainer.AllRunbookContainer.Remove(container);
        }

        /// <summary>
        /// Removes the runbook from both lists; its Container reference and XML element are left as
        /// they are.
        /// </summary>
        public void RemoveRunbook(Runbook runbook)
        {
            this.Runbooks.Remove(runbook);
            RunbookContainer.AllRunbooks.Remove(runbook);
        }
    }
}
