/*
 * Loads a tree of runbook containers and runbooks from an XML settings file and exposes it for
 * binding. Commands edit the tree by changing the XmlDocument directly, then save it and rebuild
 * the whole model from the saved file. The XML document and the RunbookContainer and Runbook
 * objects are both changed on add and remove, and every save reloads them, so the bound
 * collections are replaced by fresh objects. Three flags choose whether the dashboard, the runbook
 * editor or the execution view is shown, and they are switched together. The forms for adding and
 * renaming containers are built in code as MahApps flyouts bound back to this view model. Editing
 * and executing runbooks are announced through Communicator messages to whatever has registered
 * for them.
 */
namespace PSADTPackageWizard.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml;
    using MahApps.Metro.Controls;
    using PSADTPackageWizard.Converter;
    using PSADTPackageWizard.Model;

    /// <summary>
    /// Registers itself with the main window view model as a child in the constructor and keeps
    /// that reference in _mainViewModel.
    /// </summary>
    public class RunbooksViewModel: BaseChildViewModel
    {
        private ObservableCollection<Runbook> _allRunbooks;
        private ObservableCollection<RunbookContainer> _allRunbookContainer;
        /// <summary>
        /// After each successful load this holds exactly one element, the root container.
        /// LoadRunbooks assigns a new collection rather than clearing the old one, so bindings are
        /// told through the property change.
        /// </summary>
        private ObservableCollection<RunbookContainer> _allRootRunbookContainer;
        /// <summary>
        /// Resolved once in the constructor to Settings\Runbooks.xml under
        /// App.GetAppDataFolderPath(); loading and saving both use this one path.
        /// </summary>
        private string _runbooksXmlFilePath;
        /// <summary>
        /// The in-memory document that every add, rename and remove edits. Each load replaces it
        /// with a new XmlDocument, so elements taken before a save belong to the discarded
        /// document.
        /// </summary>
        private XmlDocument _runbooksXmlDocument;
        private Runbook _selectedRunbook;
        private RunbookContainer _selectedRunbookContainer;
        private MainWindowViewModel _mainViewModel;
        private bool _showingDashboard;
        private bool _showingRunbookEditor;
        private bool _showingRunbookExecution;
        /// <summary>
        /// Only one flyout is tracked: ShowFlyout overwrites this field and CloseFlyout sets it
        /// back to null.
        /// </summary>
        private Flyout _flyoutForm;
        private string _currentAddingRunbookContainerName;
        private string _currentEditingRunbookContainerName;
        /// <summary>
        /// The container name captured when the edit flyout opened, for OnCancelFlyoutCommand.
        /// CloseFlyout sets it to an empty string.
        /// </summary>
        private string _beforeEditingRunbookContainerName;
        /// <summary>
        /// Set when a submitted container name already exists in the document, and it drives the
        /// red "already in use" text. Only CloseFlyout clears it, so the message stays visible
        /// while the user keeps typing.
        /// </summary>
        private bool _isCurrentRunbookContainerNameNotValid;

        public Runbook SelectedRunbook
        {
            get { return _selectedRunbook; }
            set { 
                _selectedRunbook = value;
                NotifyPropertyChanged("SelectedRunbook");
            }
        }

        public RunbookContainer SelectedRunbookContainer
        {
            get { return _selectedRunbookContainer; }
            set 
            { 
                _selectedRunbookContainer = value;
                NotifyPropertyChanged("SelectedRunbookContainer");
                // Selecting a container always switches back to the dashboard, even when the
                // editor or execution view was showing.
                ShowDashboard();
            }
        }

        public ObservableCollection<Runbook> AllRunbooks
        {
            get { return _allRunbooks; }
            set { 
                _allRunbooks = value;
                NotifyPropertyChanged("AllRunbooks");
            }
        }

        public ObservableCollection<RunbookContainer> AllRunbookContainer
        {
            get { return _allRunbookContainer; }
            set
            {
                _allRunbookContainer = value;
                NotifyPropertyChanged("AllRunbookContainer");
            }
        }

        public ObservableCollection<RunbookContainer> AllRootRunbookContainer
        {
            get { return _allRootRunbookContainer; }
            set 
            { 
                _allRootRunbookContainer = value;
                NotifyPropertyChanged("AllRootRunbookContainer");
            }
        }

        /// <summary>
        /// The three view flags raise PropertyChanged only when their value actually changes, so
        /// the Show methods can set all three without sending redundant notifications.
        /// </summary>
        public bool ShowingDashboard
        {
            get { return _showingDashboard; }
            set { 
                if (_showingDashboard != value)
                {
                    _showingDashboard = value;
                    NotifyPropertyChanged("ShowingDashboard");
                }
            }
        }

        public bool ShowingRunbookEditor
        {
            get { return _showingRunbookEditor; }
            set
            {
                if (_showingRunbookEditor != value)
                {
                    _showingRunbookEditor = value;
                    NotifyPropertyChanged("ShowingRunbookEditor");
                }
            }
        }

        public bool ShowingRunbookExecution
        {
            get { return _showingRunbookExecution; }
            set {
                if (_showingRunbookExecution != value)
                {
                    _showingRunbookExecution = value;
                    NotifyPropertyChanged("ShowingRunbookExecution");
                }
            }
        }

        public string CurrentAddingRunbookContainerName
        {
            get { return _currentAddingRunbookContainerName; }
            set 
            { 
                _currentAddingRunbookContainerName = value;
                NotifyPropertyChanged("CurrentAddingRunbookContainerName");
            }
        }

        public string CurrentEditingRunbookContainerName
        {
            get { return _currentEditingRunbookContainerName; }
            set 
            { 
                _currentEditingRunbookContainerName = value;
                NotifyPropertyChanged("CurrentEditingRunbookContainerName");
            }
        }

        public bool IsCurrentRunbookContainerNameNotValid
        {
            get { return _isCurrentRunbookContainerNameNotValid; }
            set {
                _isCurrentRunbookContainerNameNotValid = value;
                NotifyPropertyChanged("IsCurrentRunbookContainerNameNotValid");
            }
        }

        /// <summary>
        /// All command properties are null until InitCommands runs in the constructor. The message
        /// handlers and flyout buttons call through these properties.
        /// </summary>
        public ICommand AddRunbookCommand { get; set; }
        public ICommand SaveRunbooksCommand { get; set; }
        public ICommand ShowAddRunbookContainerFlyoutFormCommand { get; set; }
        public ICommand AddRunbookContainerCommand { get; set; }
        public ICommand ShowEditRunbookCommand { get; set; }
        public ICommand ShowEditRunbookContainerFlyoutFormCommand { get; set; }
        public ICommand EditRunbookContainerCommand { get; set; }
        public ICommand CancelFlyoutCommand { get; set; }
        public ICommand ShowRunbookExecutionCommand { get; set; }
        public ICommand RemoveCommand { get; set; }
        public ICommand RemoveRunbookContainerCommand { get; set; }
        public ICommand RemoveRunbookCommand { get; set; }

        /// <summary>
        /// Order matters here: the path must be set before LoadRunbooks, and InitCommands must run
        /// before any registered message arrives, because the handlers execute commands.
        /// XmlDocument.Load throws on a missing or malformed file, and that exception leaves the
        /// constructor.
        /// </summary>
        public RunbooksViewModel(MainWindowViewModel mainWindowViewModel)
            : base(mainWindowViewModel)
        {
            this._mainViewModel = mainWindowViewModel;
            this._mainViewModel.AddChildViewModel(this);
            this.ShowDashboard();

            AllRunbooks = new ObservableCollection<Runbook>();
            AllRunbookContainer = new ObservableCollection<RunbookContainer>();
            AllRootRunbookContainer = new ObservableCollection<RunbookContainer>();

            this._runbooksXmlFilePath = Path.Combine(App.GetAppDataFolderPath(), "Settings", "Runbooks.xml");
            LoadRunbooks();
            InitCommands();

            // Whether the editor was saved or cancelled, the document is written and reloaded and
            // the dashboard returns.
            Communicator.Register(new ViewModelMessage(ViewModelMessages.EditingRunbookSaved), (addedRunbook) =>
            {
                this.SaveRunbooksCommand.Execute(null);
                this.ShowDashboard();
            });
            Communicator.Register(new ViewModelMessage(ViewModelMessages.EditingRunbookCanceled), (addedRunbook) =>
            {
                this.SaveRunbooksCommand.Execute(null);
                this.ShowDashboard();
            });
            // Both handlers execute with a null parameter, so the commands fall back to the
            // current SelectedRunbook.
            Communicator.Register(new ViewModelMessage(ViewModelMessages.ShowRunbookEditor), (addedRunbook) =>
            {
                this.ShowEditRunbookCommand.Execute(null);
            });
            Communicator.Register(new ViewModelMessage(ViewModelMessages.ShowRunbookExecution), (addedRunbook) =>
            {
                this.ShowRunbookExecutionCommand.Execute(null);
            });
        }

        private void InitCommands()
        {
            this.AddRunbookCommand = new DelegateCommand(param => this.OnAddRunbookCommand(),
                                                            param => this.OnCanAddRunbookCommand());

            this.SaveRunbooksCommand = new DelegateCommand(param => this.OnSaveRunbooksCommand());

            this.ShowAddRunbookContainerFlyoutFormCommand = new DelegateCommand(param => this.OnShowAddRunbookContainerFlyoutFormCommand(),
                                                                                    param => this.OnCanShowAddRunbookContainerFlyoutFormCommand());

            this.AddRunbookContainerCommand = new DelegateCommand(param => this.OnAddRunbookContainerCommand());
            
            this.ShowEditRunbookCommand = new DelegateCommand(param => this.OnShowEditRunbookCommand(param),
                                                                param => this.OnCanShowEditRunbookCommand());

            // The edit flyout reuses the add flyout's CanExecute, so it is available only while a
            // container is selected and no runbook is.
            this.ShowEditRunbookContainerFlyoutFormCommand = new DelegateCommand(param => this.OnShowEditRunbookContainerFlyoutFormCommand(),
                                                                                    param => this.OnCanShowAddRunbookContainerFlyoutFormCommand());

            // AddRunbookContainerCommand, EditRunbookContainerCommand, RemoveRunbookCommand and
            // RemoveRunbookContainerCommand have no CanExecute predicate. Their handlers use the
            // current selection, which OnRemoveCommand and the flyout-opening handlers check
            // before reaching them.
            this.EditRunbookContainerCommand = new DelegateCommand(param => this.OnEditRunbookContainerCommand());
            
            this.CancelFlyoutCommand = new DelegateCommand(param => this.OnCancelFlyoutCommand());

            this.ShowRunbookExecutionCommand = new DelegateCommand(param => this.OnShowRunbookExecutionCommand(param),
                                                                param => this.OnCanShowRunbookExecution());

            // The root container has no parent to be removed from.
            this.RemoveCommand = new DelegateCommand(param => this.OnRemoveCommand(),
                                                        param => this.SelectedRunbook != null || (this.SelectedRunbookContainer != null && this.SelectedRunbookContainer.ParentContainer != null));

            this.RemoveRunbookCommand = new DelegateCommand(param => this.OnRemoveRunbookCommand());

            this.RemoveRunbookContainerCommand = new DelegateCommand(param => this.OnRemoveRunbookContainerCommand());

            
        }

        /// <summary>
        /// Reads the file into a new XmlDocument, which drops any unsaved changes held in the
        /// previous one. The model is then built from the first RunbookContainer found under a
        /// Runbooks element, and SelectSingleNode takes the first match in document order.
        /// </summary>
        private void LoadRunbooks()
        {
            this._runbooksXmlDocument = new XmlDocument();
            this._runbooksXmlDocument.Load(this._runbooksXmlFilePath);

            // Reset the helper lists
            RunbookContainer.AllRunbookContainer = null;
            RunbookContainer.AllRunbooks = null;

            RunbookContainer rootRunbookContainer = null;
            var rootXPath = "//Runbooks[1]/RunbookContainer[1]";
            var rootElement = this._runbooksXmlDocument.SelectSingleNode(rootXPath) as XmlElement;
            // If no root element is found, no messages are sent, AllRootRunbookContainer keeps its
            // previous collection, and the static lists stay null.
            if (rootElement != null)
            {
                rootRunbookContainer = new RunbookContainer(rootElement);
                rootRunbookContainer.Load();

                this.AllRootRunbookContainer = new ObservableCollection<RunbookContainer>();
                this.AllRootRunbookContainer.Add(rootRunbookContainer);

                // The root goes to index 0 of the static container list, so listeners to
                // AllRunbookContainerLoaded find it first. The static list objects themselves are
                // the message payloads.
                RunbookContainer.AllRunbookContainer.Insert(0, rootRunbookContainer);

                Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.AllRunbookContainerLoaded), RunbookContainer.AllRunbookContainer);
                Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.AllRunbooksLoaded), RunbookContainer.AllRunbooks);
            }

            
        }

        /// <summary>
        /// Creates a new modal flyout at the left edge of the main window, 250 wide by default,
        /// with the given grid as its content.
        /// </summary>
        private void ShowFlyout(string header, Grid contentGrid, double width = 250, InputBindingCollection inputBindings = null)
        {
            _flyoutForm = new Flyout();

            _flyoutForm.Header = header;
            _flyoutForm.Content = contentGrid;

            _flyoutForm.IsModal = true;
            _flyoutForm.Width = width;
            _flyoutForm.Position = Position.Left;
            _flyoutForm.Theme = FlyoutTheme.Adapt;

            // Setting the DataContext to this view model lets the Binding paths in the built
            // grids, such as CurrentAddingRunbookContainerName, resolve.
            _flyoutForm.DataContext = this;

            // The bindings are attached to the flyout, so Enter and Escape act while focus is
            // inside it.
            if (inputBindings != null)
            {
                foreach (InputBinding input in inputBindings)
                {
                    _flyoutForm.InputBindings.Add(input);
                }
            }

           

            // The main window must be a MetroWindow, or this cast throws InvalidCastException.
            MetroWindow window = (MetroWindow)System.Windows.Application.Current.MainWindow;
            window.Flyouts.Items.Add(_flyoutForm);

            _flyoutForm.IsOpen = true;
        }

        /// <summary>
        /// Must follow ShowFlyout, since _flyoutForm is dereferenced. It resets all form state, so
        /// the next flyout starts with an empty name and no error shown.
        /// </summary>
        private void CloseFlyout()
        {
            _flyoutForm.IsOpen = false;

            MetroWindow window = (MetroWindow)System.Windows.Application.Current.MainWindow;
            window.Flyouts.Items.Remove(_flyoutForm);

            this.CurrentAddingRunbookContainerName = "";
            this.CurrentEditingRunbookContainerName = "";
            this.IsCurrentRunbookContainerNameNotValid = false;
            this._beforeEditingRunbookContainerName = "";

            _flyoutForm = null;
        }

        /// <summary>
        /// Each Show method clears the other two flags before setting its own, so two flags are
        /// never true at once. For example, going from the editor to the dashboard:
        /// ShowingRunbookExecution is already false and raises nothing, ShowingRunbookEditor
        /// becomes false and notifies, then ShowingDashboard becomes true and notifies.
        /// </summary>
        private void ShowRunbookEditor()
        {
            this.ShowingRunbookExecution = false;
            this.ShowingDashboard = false;
            this.ShowingRunbookEditor = true;
        }

        private void ShowRunbookExecution()
        {
            this.ShowingDashboard = false;
            this.ShowingRunbookEditor = false;
            this.ShowingRunbookExecution = true;
        }

        private void ShowDashboard()
        {
            this.ShowingRunbookExecution = false;
            this.ShowingRunbookEditor = false;
            this.ShowingDashboard = true;
        }

        /// <summary>
        /// Scans every RunbookContainer element anywhere in the current document, so a name must be
        /// unique across the whole tree, not just among siblings. The == comparison is
        /// case-sensitive: with "Tools" present, "Tools" returns true and "tools" returns false. A
        /// null name is compared as "". Elements without a Name attribute are skipped, so ""
        /// matches only an explicitly empty attribute.
        /// </summary>
        private bool RunbookContainerNameExists(string name)
        {
            foreach (XmlElement element in this._runbooksXmlDocument.SelectNodes("//RunbookContainer"))
            {
                if (element.HasAttribute("Name") && element.GetAttribute("Name") == (name ?? ""))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A runbook can be added only to a selected container, and not while a runbook is
        /// selected.
        /// </summary>
        private bool OnCanAddRunbookCommand()
        {
            return this.SelectedRunbookContainer != null && this.SelectedRunbook == null;
        }
        /// <summary>
        /// The new element is created by the document but not attached to any parent here. The
        /// runbook is tied to its container only through the Container property before the
        /// AddRunbook message goes out and the editor view is shown.
        /// </summary>
        private void OnAddRunbookCommand()
        {
            var container = this.SelectedRunbookContainer;
            var runbookElement = this._runbooksXmlDocument.CreateElement("Runbook");
            Runbook newRunbook = new Runbook(runbookElement);
            
            newRunbook.Container = container;
            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.AddRunbook), newRunbook);
            

            ShowRunbookEditor();
        }

        /// <summary>
        /// Adds under the selected container, including the root. On a name clash it only sets the
        /// error flag and leaves the flyout open. An empty name passes unless some container
        /// already has an empty Name.
        /// </summary>
        private void OnAddRunbookContainerCommand()
        {
            var container = this.SelectedRunbookContainer;

            var nameExists = this.RunbookContainerNameExists(this.CurrentAddingRunbookContainerName);
            if (nameExists)
            {
                this.IsCurrentRunbookContainerNameNotValid = true;
            }
            else
            {

                var element = this._runbooksXmlDocument.CreateElement("RunbookContainer");
                element.SetAttribute("Name", this.CurrentAddingRunbookContainerName);

                // Each new container gets empty RunbookContainers and Runbooks children, which is
                // the layout that LoadRunbooks' tree and the remove handlers navigate.
                element.AppendChild(this._runbooksXmlDocument.CreateElement("RunbookContainers"));
                element.AppendChild(this._runbooksXmlDocument.CreateElement("Runbooks"));

                // The selected container's element needs a RunbookContainers child, or
                // SelectSingleNode returns null and AppendChild throws.
                container.XmlElement.SelectSingleNode("RunbookContainers").AppendChild(element);

                var newRunbookContainer = new RunbookContainer(element);

                // The model tree is updated alongside the XML. The save that follows reloads from
                // the file and replaces these objects anyway.
                container.AddContainer(newRunbookContainer);

                this.SaveRunbooksCommand.Execute(null);
                this.CloseFlyout();
            }
        }

        private bool OnCanShowAddRunbookContainerFlyoutFormCommand()
        {
            return this.SelectedRunbookContainer != null && this.SelectedRunbook == null;
        }
        /// <summary>
        /// Builds the add form in code. For the root, container is left null and the label shows
        /// "Root", but the new container is still added under the root by
        /// OnAddRunbookContainerCommand.
        /// </summary>
        private void OnShowAddRunbookContainerFlyoutFormCommand()
        {
            if (this.SelectedRunbookContainer == null) return;

            var container = this.SelectedRunbookContainer.IsRoot ? null : this.SelectedRunbookContainer;
            var containerName = this.SelectedRunbookContainer.IsRoot ? "Root" : container.Name;

            var header = "Add Container";

            Grid grid = new Grid();
            grid.Margin = new Thickness(10);
            
            StackPanel stackPanel = new StackPanel();

            TextBlock tb = new TextBlock();
            tb.Name = "moveToContainer";
            tb.Text = "Parent: " + containerName;
            stackPanel.Children.Add(tb);

            stackPanel.Children.Add(new TextBlock());

            tb = new TextBlock();
            tb.Text = "Name";

            TextBox txt = new TextBox();
            // A TextBox pushes Text on LostFocus by default. PropertyChanged keeps the property
            // current while typing, so the Enter binding submits the typed name without focus
            // leaving the box.
            Binding containerNameBinding = new Binding("CurrentAddingRunbookContainerName");
            containerNameBinding.Mode = BindingMode.TwoWay;
            containerNameBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            txt.SetBinding(TextBox.TextProperty, containerNameBinding);
            

            stackPanel.Children.Add(tb);
            stackPanel.Children.Add(txt);

            stackPanel.Children.Add(new TextBlock());

            tb = new TextBlock();
            tb.Text = "The name is already in use.";
            tb.Foreground = Brushes.Red;
            // Shows the error text only while IsCurrentRunbookContainerNameNotValid is set,
            // converted through BoolToVisibility.
            Binding nameIsInvalidBinding = new Binding("IsCurrentRunbookContainerNameNotValid");
            nameIsInvalidBinding.Mode = BindingMode.TwoWay;
            nameIsInvalidBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            nameIsInvalidBinding.Converter = new BoolToVisibility();
            tb.SetBinding(TextBlock.VisibilityProperty, nameIsInvalidBinding);

            stackPanel.Children.Add(tb);

            stackPanel.Children.Add(new TextBlock());

            Button addButton = new Button();
            addButton.Width = 100;
            addButton.HorizontalAlignment = HorizontalAlignment.Left;
            addButton.Content = "Add";
            addButton.Command = this.AddRunbookContainerCommand;

            Button cancelButton = new Button();
            cancelButton.Width = 100;
            cancelButton.HorizontalAlignment = HorizontalAlignment.Right;
            cancelButton.Content = "Cancel";
            cancelButton.Command = this.CancelFlyoutCommand;

            // Both buttons share the grid's single cell, and their alignments push them to the
            // left and right edges.
            Grid buttonGrid = new Grid();
            buttonGrid.Children.Add(addButton);
            buttonGrid.Children.Add(cancelButton);
            stackPanel.Children.Add(buttonGrid);

            grid.Children.Add(stackPanel);

            // Cleared before opening, so a name left from earlier does not appear in the new form.
            this.CurrentAddingRunbookContainerName = "";

            InputBindingCollection inputBindings = new InputBindingCollection();
            InputGesture keyEnter = new KeyGesture(Key.Enter);
            InputBinding bindingAddContainer = new InputBinding(this.AddRunbookContainerCommand, keyEnter);

            InputGesture keyEscape = new KeyGesture(Key.Escape);
            InputBinding bindingCancel = new InputBinding(this.CancelFlyoutCommand, keyEscape);

            inputBindings.Add(bindingAddContainer);
            inputBindings.Add(bindingCancel);

            this.ShowFlyout(header, grid, 250, inputBindings);
        }

        /// <summary>
        /// The container's Name is changed only when the edit is confirmed, so cancelling leaves
        /// the container untouched. CloseFlyout then resets all form fields.
        /// </summary>
        private void OnCancelFlyoutCommand()
        {
            if (this._beforeEditingRunbookContainerName != "")
            {
                this.CurrentEditingRunbookContainerName = this._beforeEditingRunbookContainerName;
            }

            this.CloseFlyout();
        }

        /// <summary>
        /// Editing needs a selected runbook and no selected container.
        /// </summary>
        private bool OnCanShowEditRunbookCommand()
        {
            return this.SelectedRunbook != null && this.SelectedRunbookContainer == null;
        }
        /// <summary>
        /// A non-null parameter is cast with as, so an object that is not a Runbook yields null. A
        /// null parameter falls back to the current selection, and the result becomes
        /// SelectedRunbook before EditRunbook is broadcast.
        /// </summary>
        private void OnShowEditRunbookCommand(object runbookToEditObj)
        {
            var runbookToEdit = runbookToEditObj != null ? (runbookToEditObj as Runbook) : this._selectedRunbook;
            this.SelectedRunbook = runbookToEdit;

            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.EditRunbook), runbookToEdit);

            this.ShowRunbookEditor();
        }

        /// <summary>
        /// The selected container's own element is included in the name scan, so confirming an
        /// unchanged name reports it as already in use. On success the new Name is assigned, then
        /// the document is saved and reloaded.
        /// </summary>
        private void OnEditRunbookContainerCommand()
        {
            var nameExists = this.RunbookContainerNameExists(this.CurrentEditingRunbookContainerName);
            if (nameExists)
            {
                this.IsCurrentRunbookContainerNameNotValid = true;
            }
            else
            {

                this.SelectedRunbookContainer.Name = this.CurrentEditingRunbookContainerName;

                this.SaveRunbooksCommand.Execute(null);
                this.CloseFlyout();

            }
        }

        /// <summary>
        /// The label shows the parent's name, or "Root" when the root itself is selected. A
        /// non-root container is expected to have a ParentContainer.
        /// </summary>
        private void OnShowEditRunbookContainerFlyoutFormCommand()
        {
            if (this.SelectedRunbookContainer == null) return;

            var containerName = this.SelectedRunbookContainer.IsRoot ? "Root" : this.SelectedRunbookContainer.ParentContainer.Name;

            var header = "Edit Container";

            Grid grid = new Grid();
            grid.Margin = new Thickness(10);

            StackPanel stackPanel = new StackPanel();

            TextBlock tb = new TextBlock();
            tb.Name = "moveToContainer";
            tb.Text = "Parent: " + containerName;
            stackPanel.Children.Add(tb);

            stackPanel.Children.Add(new TextBlock());

            tb = new TextBlock();
            tb.Text = "Name";

            TextBox txt = new TextBox();
            Binding containerNameBinding = new Binding("CurrentEditingRunbookContainerName");
            containerNameBinding.Mode = BindingMode.TwoWay;
            containerNameBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            txt.SetBinding(TextBox.TextProperty, containerNameBinding);
            

            stackPanel.Children.Add(tb);
            stackPanel.Children.Add(txt);

            stackPanel.Children.Add(new TextBlock());

            tb = new TextBlock();
            tb.Text = "The name is already in use.";
            tb.Foreground = Brushes.Red;
            Binding nameIsInvalidBinding = new Binding("IsCurrentRunbookContainerNameNotValid");
            nameIsInvalidBinding.Mode = BindingMode.TwoWay;
            nameIsInvalidBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            nameIsInvalidBinding.Converter = new BoolToVisibility();
            tb.SetBinding(TextBlock.VisibilityProperty, nameIsInvalidBinding);

            stackPanel.Children.Add(tb);

            stackPanel.Children.Add(new TextBlock());

            Button confirmButton = new Button();
            confirmButton.Width = 100;
            confirmButton.HorizontalAlignment = HorizontalAlignment.Left;
            confirmButton.Content = "Edit";
            confirmButton.Command = this.EditRunbookContainerCommand;

            Button cancelButton = new Button();
            cancelButton.Width = 100;
            cancelButton.HorizontalAlignment = HorizontalAlignment.Right;
            cancelButton.Content = "Cancel";
            cancelButton.Command = this.CancelFlyoutCommand;

            Grid buttonGrid = new Grid();
            buttonGrid.Children.Add(confirmButton);
            buttonGrid.Children.Add(cancelButton);
            stackPanel.Children.Add(buttonGrid);

            grid.Children.Add(stackPanel);

            // The text box starts with the current name. A copy is kept so a cancel can restore
            // the edit field.
            this.CurrentEditingRunbookContainerName = this.SelectedRunbookContainer.Name;
            this._beforeEditingRunbookContainerName = this.SelectedRunbookContainer.Name;

            InputBindingCollection inputBindings = new InputBindingCollection();
            InputGesture keyEnter = new KeyGesture(Key.Enter);
            InputBinding bindingEditContainer = new InputBinding(this.EditRunbookContainerCommand, keyEnter);

            InputGesture keyEscape = new KeyGesture(Key.Escape);
            InputBinding bindingCancel = new InputBinding(this.CancelFlyoutCommand, keyEscape);

            inputBindings.Add(bindingEditContainer);
            inputBindings.Add(bindingCancel);

            this.ShowFlyout(header, grid, 250, inputBindings);
        }

        /// <summary>
        /// When both a runbook and a container are selected, the runbook is removed.
        /// </summary>
        private void OnRemoveCommand()
        {
            if (this.SelectedRunbook != null)
            {
                this.RemoveRunbookCommand.Execute(null);
            }
            else 
            {
                this.RemoveRunbookContainerCommand.Execute(null);
            }
        }

        /// <summary>
        /// The runbook's ParentNode is its container's Runbooks element. ParentNode.ParentNode is
        /// the container element, and SelectSingleNode("Runbooks") returns that same list to remove
        /// from. The XML is changed first, then the model, then save and reload.
        /// </summary>
        private void OnRemoveRunbookCommand()
        {
            this.SelectedRunbook.XmlElement.ParentNode.ParentNode.SelectSingleNode("Runbooks").RemoveChild(this.SelectedRunbook.XmlElement);
            this.SelectedRunbook.Container.RemoveRunbook(this.SelectedRunbook);

            this.SaveRunbooksCommand.Execute(null);
        }

        /// <summary>
        /// Uses the same two-level walk as runbook removal, through RunbookContainers.
        /// RemoveCommand's predicate keeps the root, which has no ParentContainer, from reaching
        /// this.
        /// </summary>
        private void OnRemoveRunbookContainerCommand()
        {
            this.SelectedRunbookContainer.XmlElement.ParentNode.ParentNode.SelectSingleNode("RunbookContainers").RemoveChild(this.SelectedRunbookContainer.XmlElement);
            this.SelectedRunbookContainer.ParentContainer.RemoveContainer(this.SelectedRunbookContainer);
            
            this.SaveRunbooksCommand.Execute(null);
        }

        /// <summary>
        /// Every save is followed by a full reload, which rebuilds all Runbook and RunbookContainer
        /// objects. SelectedRunbook and SelectedRunbookContainer are not reassigned here.
        /// </summary>
        private void OnSaveRunbooksCommand()
        {
            this._runbooksXmlDocument.Save(this._runbooksXmlFilePath);
            this.LoadRunbooks();
        }

        /// <summary>
        /// Execution needs a selected runbook with at least one package; a runbook with zero
        /// packages disables the command.
        /// </summary>
        private bool OnCanShowRunbookExecution()
        {
            return this.SelectedRunbook != null && this.SelectedRunbook.Packages.Count > 0;
        }
        /// <summary>
        /// Resolves the runbook the same way as OnShowEditRunbookCommand, then broadcasts
        /// ExecuteRunbook and switches to the execution view.
        /// </summary>
        private void OnShowRunbookExecutionCommand(object runbookToExecuteObj)
        {
            var runbookToExecute = runbookToExecuteObj != null ? (runbookToExecuteObj as Runbook) : this._selectedRunbook;
            this.SelectedRunbook = runbookToExecute;
            
            Communicator.NotifyRegistered(new ViewModelMessage(ViewModelMessages.ExecuteRunbook), runbookToExecute);
            
            this.ShowRunbookExecution();
            
        }

    }
}
