using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PSADTPackageWizard.ViewModel;
using System.Windows.Media;
using System.Diagnostics;
using System;
using System.Linq;
using System.Collections.Generic;

namespace PSADTPackageWizard.View.UserControls
{
    /// <summary>
    /// Interaction logic for RunbookEditorUserControl.xaml
    /// </summary>
    public partial class RunbookEditorUserControl : UserControl
    {
        /// <summary>
        /// Hosts the package library tree and the runbook list. Dragging from the tree copies a
        /// package into the runbook; dragging inside the list moves one.
        /// </summary>
        public RunbookEditorUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Drag state shared by the tree and the list. ResetDragState returns every field here to
        /// its idle value, except _topWindow and _controlBackgroundBrush.
        /// </summary>
        private bool _isDragging = false;
        private object sourceObject;
        private DependencyObject sourceItem;
        private FrameworkElement sourceUIElement;
        private object sourceCollection;
        private Point _initialMousePosition;
        /// <summary>
        /// Captured once when the control is created. All drag distances are measured in this
        /// window's coordinates.
        /// </summary>
        private Window _topWindow = Application.Current.MainWindow;
        private Popup dragPopup;
        private DragAdorner currentDragAdorner;
        private object _lastDragOverItem;
        private int previewObjectDropIndex = -1;
        private int targetDropIndex = -1;
        private Brush _controlBackgroundBrush = null;
        
        /// <summary>
        ///  Process user selection of a Runbook.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PackagesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView source = sender as TreeView;
            RunbookEditorViewModel runbookEditorViewModel = this.DataContext as RunbookEditorViewModel;
            if (source.SelectedItem is Model.Package)
            {
                runbookEditorViewModel.SelectedPackage = source.SelectedItem as Model.Package;
            }
            else
            {
                // Any selection that is not a Package is passed on as a container, and the cast
                // yields null for other types.
                runbookEditorViewModel.SelectedPackageContainer = source.SelectedItem as Model.PackageContainer;
            }
        }

        /// <summary>
        /// Returns the nearest visual ancestor of type T, not counting the starting element itself,
        /// or null once the top of the tree is reached.
        /// </summary>
        public T FindParent<T>(DependencyObject from) where T : class
        {
            // Recurse up the visual hierarch and find an object of Type T
            T result = null;

            DependencyObject parent = VisualTreeHelper.GetParent(from);
            if (parent is T)
                result = parent as T;
            else if (parent != null)
                result = FindParent<T>(parent);

            return result;
        }

        /// <summary>
        /// Runs after every drag, whether it ended in a drop or was cancelled.
        /// </summary>
        private void ResetDragState()
        {
            _isDragging = false;
            previewObjectDropIndex = -1;
            targetDropIndex = -1;
            // Clear the 'SourceItem' - We need to detect a new mouse-down action
            // before we can start a new drag operation.
            this.sourceItem = null;
            this.sourceObject = null;
            this.sourceUIElement = null;
            this.sourceCollection = null;
            this.dragPopup = null;
            this._initialMousePosition = default(Point);
            this._lastDragOverItem = null;

            if (this.currentDragAdorner != null)
            {
                this.currentDragAdorner.Destroy();
            }
            this.currentDragAdorner = null;

        }

        private void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press during a running drag must not overwrite the source fields.
            if (_isDragging)
                return;
            // A press that is not on a package arms no drag.
            this.sourceObject = null;

            // Find the source TreeViewItem
            // Perform a hit test, detecting for ScrollBarThumb which will hijack drag operations
            HitTestResult result = VisualTreeHelper.HitTest(sender as TreeView, e.GetPosition(sender as TreeView));

            // If we found a TreeViewItem and the user has left-clicked...
            if (result.VisualHit != null)
            {
                // Obtain the source TreeViewItem
                TreeViewItem tvi = FindParent<TreeViewItem>(result.VisualHit);

                // ...we have a TreeViewItem which is eligible to initiate a drag operation
                if (tvi != null)
                {
                    // Is the selected node of type Package?
                    // Note: String comparison appears faster than determining Type???
                    object o = tvi.DataContext;
                    // Only Package items can start a drag. Containers and other nodes leave the
                    // source fields unset, so the mouse-move check fails.
                    if (o.GetType().Name == "Package")
                    {
                        // Start point for the movement threshold checked in
                        // TreeView_PreviewMouseMove.
                        _initialMousePosition = e.GetPosition(_topWindow);
                        this.sourceItem = tvi;
                        this.sourceObject = tvi.DataContext;
                        this.sourceUIElement = sender as TreeView;
                        this.sourceCollection = (sender as ItemsControl).ItemsSource;
                    }
                }

            }
        }

        /// <summary>
        ///  Primary function that checks to see if we are authorized to preview the mouse move event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
                return;
            // Get the current mouse position
            Point mousePos = e.GetPosition(_topWindow);
            Vector diff = _initialMousePosition - mousePos;

            // A drag starts only when both X and Y have moved more than 4 pixels since mouse-down.
            // A move of 10 pixels across and 2 down does not start one.
            if (!_isDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                // Check that the mouse cursor has moved a reasonable amount and that the source data is not nothing.
                // (We may not have data if the user only double-clicked to initiate an edit action.)
                if (((Math.Abs(diff.X) > 4) && (Math.Abs(diff.Y) > 4)) &&
                    (this.sourceObject != null) &&
                    (MouseButtonState.Pressed == e.LeftButton) && !_isDragging)
                {
                    // Set first so the mouse handlers ignore events raised while the drag runs.
                    _isDragging = true;

                    UserControl parentUserControl = FindParent<UserControl>(this.sourceUIElement);
                    // The whole control accepts the drag so PreviewDragOver fires anywhere over it
                    // and the popup can follow the cursor.
                    parentUserControl.AllowDrop = true;
                    parentUserControl.PreviewDragOver += new DragEventHandler(dragScope_PreviewDragOver);

                    // The currently selected object will follow the mouse, as if it is part of the mouse.
                    dragPopup = (sender as TreeView).FindResource("packageDragPopup") as Popup;
                    dragPopup.DataContext = this.sourceObject;
                    // Absolute placement makes the offsets set in dragScope_PreviewDragOver screen
                    // coordinates.
                    dragPopup.Placement = PlacementMode.Absolute;
                    dragPopup.IsOpen = true;

                    // Trigger the drag from the sourceUIElement
                    DragDrop.DoDragDrop(this.sourceUIElement, this.sourceObject, DragDropEffects.Copy);

                    // DoDragDrop blocks until the drop or cancel, so everything below is cleanup
                    // after the drag has ended.
                    dragPopup.IsOpen = false;
                    dragPopup = null;

                    parentUserControl.AllowDrop = false;
                    // A new delegate for the same handler and target compares equal, so this
                    // removes the one added above.
                    parentUserControl.PreviewDragOver -= new DragEventHandler(dragScope_PreviewDragOver);

                    // Reset the drag manager.
                    this.ResetDragState();
                }
            }

        }

        /// <summary>
        /// This will provide the source of any drag event anywhere not just on the targets
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dragScope_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (_isDragging)
            {
                FrameworkElement fe = dragPopup.Child as FrameworkElement;
                // Adding the window's Left and Top turns the window-relative cursor position into
                // a screen position. With cursor X 300, Left 100 and popup width 200,
                // HorizontalOffset is 150, so the popup's right edge sits 50 pixels left of the
                // cursor. Vertically the popup is centred on the cursor.
                dragPopup.VerticalOffset = e.GetPosition(Application.Current.MainWindow).Y + Application.Current.MainWindow.Top - fe.ActualHeight / 2;
                dragPopup.HorizontalOffset = e.GetPosition(Application.Current.MainWindow).X + Application.Current.MainWindow.Left - fe.ActualWidth - 50;
            }
        }

        /// <summary>
        /// Same positioning as dragScope_PreviewDragOver, and likewise it only acts while a drag
        /// started here is running.
        /// </summary>
        private void MainWindow_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (_isDragging)
            {
                FrameworkElement fe = dragPopup.Child as FrameworkElement;
                dragPopup.VerticalOffset = e.GetPosition(Application.Current.MainWindow).Y + Application.Current.MainWindow.Top - fe.ActualHeight / 2;
                dragPopup.HorizontalOffset = e.GetPosition(Application.Current.MainWindow).X + Application.Current.MainWindow.Left - fe.ActualWidth - 50;
            }
        }

        private void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging)
                return;
            this.sourceObject = null;

            // Find the source ListViewItem
            // Perform a hit test, detecting for ScrollBarThumb which will hijack drag operations
            HitTestResult result = VisualTreeHelper.HitTest(sender as ListBox, e.GetPosition(sender as ListBox));

            // If we found a ListViewItem and the user has left-clicked...
            if (result.VisualHit != null)
            {
                // Obtain the source ListViewItem
                ListBoxItem lvi = FindParent<ListBoxItem>(result.VisualHit);

                // ...we have a TreeViewItem which is eligible to initiate a drag operation
                if (lvi != null)
                {
                    // Is the selected node of type Package?
                    // Note: String comparison appears faster than determining Type???
                    object o = lvi.DataContext;
                    // As in the tree, only Package items arm a drag.
                    if (o.GetType().Name == "Package")
                    {
                        _initialMousePosition = e.GetPosition(_topWindow);
                        this.sourceItem = lvi;
                        this.sourceObject = lvi.DataContext;
                        this.sourceUIElement = sender as ListBox;
                        this.sourceCollection = (sender as ItemsControl).ItemsSource;
                    }
                }

            }
        }

        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
                return;
            // Get the current mouse position
            Point mousePos = e.GetPosition(_topWindow);
            Vector diff = _initialMousePosition - mousePos;

            if (!_isDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                // Check that the mouse cursor has moved a reasonable amount and that the source data is not nothing.
                // (We may not have data if the user only double-clicked to initiate an edit action.)
                if (((Math.Abs(diff.X) > 4) && (Math.Abs(diff.Y) > 4)) &&
                    (this.sourceObject != null) &&
                    (MouseButtonState.Pressed == e.LeftButton) && !_isDragging)
                {
                    _isDragging = true;

                    // Remove the selected object from the ListBox so the drop can evaluate
                    // properly.
                    RunbookEditorViewModel viewModel = this.DataContext as RunbookEditorViewModel;
                    // The package leaves the runbook before the drag starts, so the list does not
                    // hold it while the drop position is worked out. ListBox_Drop puts it back at
                    // the drop position, and a drag that ends elsewhere at its old one.
                    Model.Package draggedPackage = this.sourceObject as Model.Package;
                    int draggedPackageIndex = viewModel.Runbook.Packages.IndexOf(draggedPackage);
                    viewModel.Runbook.Packages.Remove(draggedPackage);

                    UserControl parentUserControl = FindParent<UserControl>(this.sourceUIElement);
                    parentUserControl.AllowDrop = true;
                    parentUserControl.PreviewDragOver += new DragEventHandler(dragScope_PreviewDragOver);

                    dragPopup = (sender as ListBox).FindResource("packageDragPopup") as Popup;
                    dragPopup.DataContext = this.sourceObject;
                    dragPopup.Placement = PlacementMode.Absolute;
                    dragPopup.IsOpen = true;

                    // Trigger the drag from the sourceUIElement
                    // Here we're using 'Move' but you could substitute 'Copy'
                    DragDrop.DoDragDrop(this.sourceUIElement, this.sourceObject, DragDropEffects.Move);
                    if (!viewModel.Runbook.Packages.Contains(draggedPackage))
                        viewModel.Runbook.Packages.Insert(draggedPackageIndex, draggedPackage);

                    dragPopup.IsOpen = false;
                    dragPopup = null;

                    parentUserControl.AllowDrop = false;
                    parentUserControl.PreviewDragOver -= new DragEventHandler(dragScope_PreviewDragOver);

                    // Reset the drag manager.
                    this.ResetDragState();
                }
            }
        }
        private void ListBox_DragEnter(object sender, DragEventArgs e)
        {
            _controlBackgroundBrush = (sender as ItemsControl).Background;
        }
        /// <summary>
        /// This is an event always fires when a drag event is detected.
        /// It uses a style for feedback.
        /// </summary>
        private void ListBox_DragOver(object sender, DragEventArgs e)
        {
            ListBox listBox = sender as ListBox;

            // Check to see if this is the correct data
            if (e.Data.GetDataPresent(typeof(Model.Package)))
            {
                // Obtain the ListViewItem under the DragEventArgs position
                HitTestResult result = VisualTreeHelper.HitTest(sender as ListBox, e.GetPosition(sender as ListBox));
                if (result.VisualHit != null)
                {
                    ListBoxItem lvi = FindParent<ListBoxItem>(result.VisualHit);
                    ListBox lb = FindParent<ListBox>(result.VisualHit);
                    // Identify if this is a ListBoxItem
                    if (lvi != null)
                    {
                        // Only apply an adorner if we don't already have one on the object
                        if (_lastDragOverItem != lvi)
                        {
                            // If we had one visible on another object, destroy it.
                            if (_lastDragOverItem != null)
                            {
                                // Only one adorner exists at a time. The previous item's highlight
                                // is removed before a new one is made.
                                this.currentDragAdorner.Destroy();
                            }
                            // If the results identifies this as a ListBoxItem, let's use it.
                            // This will highlight whichever ListBoxItem we are currently
                            // hovering over.
                            this.currentDragAdorner = new DragAdorner(lvi, e.GetPosition(lvi));
                            // Remembering the item lets later DragOver events on it just move the
                            // hover point instead of recreating the adorner.
                            this._lastDragOverItem = lvi;
                        }
                        else
                        {
                            // The object already has an adorner, just update it's position
                            currentDragAdorner.HoverPoint = e.GetPosition(lvi);
                            currentDragAdorner.Update();
                        }
                    }
                    // No ListBoxItem, maybe this is an empty collection?
                    else if (lb != null)
                    {
                        // Only bother looking if the list has data.
                        if (listBox.Items.Count > 0)
                        {
                            // Over the list's empty space the last item gets the highlight, so the
                            // drop position is taken relative to that item.
                            lvi = listBox.ItemContainerGenerator.ContainerFromIndex(listBox.Items.Count - 1) as ListBoxItem;
                            if (_lastDragOverItem != lvi)
                            {
                                if (_lastDragOverItem != null)
                                {
                                    this.currentDragAdorner.Destroy();
                                }
                                // If the results identifies this as a ListBoxItem, let's use it.
                                // This will highlight whichever ListBoxItem we are currently
                                // hovering over.
                                this.currentDragAdorner = new DragAdorner(lvi, e.GetPosition(lvi));
                                this._lastDragOverItem = lvi;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Leaving to a point that is neither inside an item nor on the adorner clears the
        /// highlight. It also takes the dragged package out of the runbook if it is there.
        /// </summary>
        private void ListBox_DragLeave(object sender, DragEventArgs e)
        {
            RunbookEditorViewModel viewModel = this.DataContext as RunbookEditorViewModel;
            HitTestResult result = VisualTreeHelper.HitTest(sender as ListBox, e.GetPosition(sender as ListBox));
            Model.Package draggedData = e.Data.GetData(typeof(Model.Package)) as Model.Package;

            if (result != null && result.VisualHit != null && FindParent<ListBoxItem>(result.VisualHit) == null &&
                !(result.VisualHit == this.currentDragAdorner))
            {
                if (this.currentDragAdorner != null)
                    this.currentDragAdorner.Destroy();

                _lastDragOverItem = null;

                if (viewModel.Runbook.Packages.Contains(draggedData))
                {
                    viewModel.Runbook.Packages.Remove(draggedData);
                }
            }
        }

        /// <summary>
        /// Accepts only drags started in this control that carry a Package. The package is inserted
        /// relative to the highlighted item.
        /// </summary>
        private void ListBox_Drop(object sender, DragEventArgs e)
        {
            // If the DataObject contains Package data, extract it.
            if (this._isDragging && e.Data.GetDataPresent(typeof(Model.Package)))
            {
                Model.Package draggedPackage = e.Data.GetData(typeof(Model.Package)) as Model.Package;
                RunbookEditorViewModel viewModel = this.DataContext as RunbookEditorViewModel;

                previewObjectDropIndex = (sender as ListBox).Items.IndexOf(draggedPackage);
                targetDropIndex = previewObjectDropIndex;

                int draggedOverIndex = -1;
                if (this.currentDragAdorner != null)
                {
                    draggedOverIndex = (sender as ListBox).ItemContainerGenerator.IndexFromContainer(this.currentDragAdorner.AdornedElement);
                }
                // With no highlighted item, or one that is no longer in the list, the package goes
                // to the top.
                if (draggedOverIndex < 0)
                {
                    viewModel.Runbook.Packages.Insert(0, draggedPackage);
                }
                else
                {
                    // The upper half inserts before the hovered item and the lower half after it.
                    // Over index 2, the upper half gives index 2 and the lower half index 3.
                    if (this.currentDragAdorner.IsInFirstHalf)
                    {
                        viewModel.Runbook.Packages.Insert(draggedOverIndex, draggedPackage);
                    }
                    else
                    {
                        viewModel.Runbook.Packages.Insert(draggedOverIndex + 1, draggedPackage);
                    }
                }
            }
        }
    }
}
