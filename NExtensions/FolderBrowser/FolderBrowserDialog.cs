/*
 * Provides a templated folder picker that shows drives or root folders in a tree, hosted either in
 * a Popup or a separate Window. Show records the starting folder, opens the host and returns a
 * Task. A pool thread blocks that task until parentClosed sets resetEvent, and the task then
 * yields selectedFolder. OnApplyTemplate wires the template parts and queues LoadTree, which fills
 * the tree and expands it to selectedFolder. Selecting a node updates selectedFolder; OK or Enter
 * close the host and keep it, while Cancel, the close button or Escape restore initialFolder
 * first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace NExtensions.FolderBrowser
{
    /// <summary>
    /// Each named part is optional; OnApplyTemplate looks every one up with "as" and skips wiring
    /// when it is absent.
    /// </summary>
    [TemplatePart(Name = currentSelectionName, Type = typeof(TextBlock))]
    [TemplatePart(Name = okButtonName, Type = typeof(Button))]
    [TemplatePart(Name = cancelButtonName, Type = typeof(Button))]
    [TemplatePart(Name = closeButtonName, Type = typeof(Button))]
    [TemplatePart(Name = treeViewName, Type = typeof(TreeView))]
    public class FolderBrowserDialog : Control
    {
        private const string currentSelectionName = "currentSelection";
        private const string okButtonName = "okButton";
        private const string cancelButtonName = "cancelButton";
        private const string closeButtonName = "closeButton";
        private const string treeViewName = "treeView";

        /// <summary>
        /// A new event is created by each Show call and set by parentClosed when the host closes.
        /// </summary>
        private ManualResetEvent resetEvent;
        /// <summary>
        /// The value returned by Show's task, overwritten by tree selection and reset to
        /// initialFolder on cancel.
        /// </summary>
        private string selectedFolder;
        private string initialFolder;
        /// <summary>
        /// Only one host is set per Show, the Window when useExternalWindow is true and the Popup
        /// otherwise.
        /// </summary>
        private Window currentWindow;
        private Popup currentPopup;
        private TextBlock currentSelection;
        private Button okButton;
        private Button cancelButton;
        private Button closeButton;
        private TreeView treeView;


        public FolderBrowserDialog()
        {
            DefaultStyleKey = typeof(FolderBrowserDialog);

            // In a design tool the dialog shows a sample path, because Show is never called there.
            if (DesignerProperties.IsInDesignTool)
            {
                initialFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            }
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Default template parts
            currentSelection = GetTemplateChild(currentSelectionName) as TextBlock;
            if (currentSelection != null &&
                !String.IsNullOrEmpty(initialFolder))
            {
                currentSelection.Text = initialFolder;
            }


            okButton = GetTemplateChild(okButtonName) as Button;
            if (okButton != null)
                okButton.Click += OK_Click;


            cancelButton = GetTemplateChild(cancelButtonName) as Button;
            if (cancelButton != null)
                cancelButton.Click += Cancel_Click;


            closeButton = GetTemplateChild(closeButtonName) as Button;
            if (closeButton != null)
                closeButton.Click += Cancel_Click;


            treeView = GetTemplateChild(treeViewName) as TreeView;
            if (treeView != null)
                treeView.SelectedItemChanged += tree_SelectedItemChanged;


            KeyUp += FolderBrowserDialog_KeyUp;


            // Queued on the dispatcher so the tree is filled after template application has
            // finished.
            Dispatcher.BeginInvoke(LoadTree);
        }


        /// <summary>
        /// Enter to validate, Escape to cancel
        /// </summary>
        private void FolderBrowserDialog_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter keeps the current selection; closing the host raises parentClosed, which
                // ends Show's wait.
                case Key.Enter:
                    if (currentPopup != null)
                        currentPopup.IsOpen = false;
                    if (currentWindow != null)
                        currentWindow.Close();
                    e.Handled = true;
                    break;

                // Same path as Cancel_Click: restore the starting folder, then close.
                case Key.Escape:
                    selectedFolder = initialFolder;
                    if (currentWindow != null)
                        currentWindow.Close();
                    if (currentPopup != null)
                        currentPopup.IsOpen = false;
                    e.Handled = true;
                    break;
            }
        }


        /// <summary>
        /// pathToExpand becomes both the starting folder and the initial result, so closing without
        /// picking anything returns it unchanged.
        /// </summary>
        public Task<string> Show(string pathToExpand, bool useExternalWindow = false)
        {
            initialFolder = pathToExpand;
            selectedFolder = pathToExpand;

            if (useExternalWindow)
            {
                currentWindow = new Window();
                currentWindow.Title = "Choisissez un dossier";
                currentWindow.Height = 500;
                currentWindow.Width = 350;
                currentWindow.Content = this;
                currentWindow.Show();
                currentWindow.Closing += parentClosed;
                // While the external window is open, focus moving to the main window's content
                // brings this window back to the front.
                var mainContent = Application.Current.MainWindow == null ? null : Application.Current.MainWindow.Content as UIElement;
                if (mainContent != null)
                    mainContent.GotFocus += MainWindowGotFocus;
            }
            else
            {
                currentPopup = new Popup();
                currentPopup.Height = 430;
                currentPopup.Width = 420;
                currentPopup.Child = this;
                // The Popup raising Closed is what ends the wait in this mode.
                currentPopup.Closed += new EventHandler(parentClosed);
                currentPopup.IsOpen = true;
            }


            var wait = resetEvent = new ManualResetEvent(false);
            return TaskEx.Run(() =>
            {
                // Blocks a thread-pool thread, not the UI thread, which must stay free to process
                // the clicks that end the wait. The event is disposed once it has ended it.
                using (wait)
                    wait.WaitOne();
                // Read after the wait, so it holds the last tree selection, or initialFolder after
                // a cancel.
                return selectedFolder;
            });
        }


        /// <summary>
        /// Make sure the window stays in foreground, because user can move any window to foreground
        /// to hide our window. This is only for the external window
        /// </summary>
        private void MainWindowGotFocus(object sender, RoutedEventArgs e)
        {
            if (currentWindow == null)
                return;
            currentWindow.Activate();
        }


        private void parentClosed(object sender, EventArgs e)
        {
            // The waiting task is released first. Afterwards the handlers are detached and the
            // control is taken out of its host, so a later Show can host it again.
            resetEvent.Set();

            if (currentWindow != null)
            {
                currentWindow.Closing -= parentClosed;
                currentWindow.Content = null;
                currentWindow = null;
            }

            if (currentPopup != null)
            {
                currentPopup.Closed -= new EventHandler(parentClosed);
                currentPopup.Child = null;
                currentPopup = null;
            }
            var mainContent = Application.Current.MainWindow == null ? null : Application.Current.MainWindow.Content as UIElement;
            if (mainContent != null)
                mainContent.GotFocus -= MainWindowGotFocus;
        }


        private void LoadTree()
        {
            if (treeView == null)
                return;


            // On macOS the tree starts with the folders directly under "/".
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                var dirInfo = new DirectoryInfo("/");
                treeView.ItemsSource = dirInfo.EnumerateDirectories()
                    .Where(a => a.Exists).Select(a => new ExpandableDirectory(a)).ToArray();
            }
            else
            {
                // Character codes 65 to 90 are 'A' to 'Z', giving "A:\" through "Z:\". Only drives
                // that exist are kept.
                var drives = Enumerable.Range(65, 26).Select(a => ((char)a).ToString() + @":\").ToArray();
                treeView.ItemsSource = drives.Select(a => new DirectoryInfo(a))
                    .Where(a => a.Exists).Select(a => new ExpandableDirectory(a)).ToArray();
            }
            // Layout is updated so the root items have containers before expansion starts.
            treeView.UpdateLayout();

            if (String.IsNullOrEmpty(selectedFolder))
                return;

            var pathToExpand = new List<ExpandableDirectory>();
            var currentNode = new DirectoryInfo(selectedFolder);
            // Walks from the folder up to its root and then reverses. For example, C:\Users\x
            // gives C:\, Users, x.
            while (currentNode != null)
            {
                pathToExpand.Add(new ExpandableDirectory(currentNode));
                currentNode = currentNode.Parent;
            }
            pathToExpand.Reverse();

            // ExpandableDirectory instances are equal when their Name matches, so this freshly
            // built chain can match the tree's own items.
            treeView.ExpandPath(comparisonSelector, pathToExpand.ToArray());
            // A second layout pass creates the containers for the newly expanded levels before the
            // last item is looked up.
            treeView.UpdateLayout();
            var itemToSelect = treeView.GetContainerFromItem(pathToExpand.Last());
            // With no container for the final folder, the tree stays as is and nothing is
            // selected.
            if (itemToSelect == null)
                return;
            itemToSelect.IsSelected = true;

            // Focus is queued on the dispatcher so it is requested after the selection has been
            // processed.
            Dispatcher.BeginInvoke(() => itemToSelect.Focus());
        }


        /// <summary>
        /// Items that are not ExpandableDirectory map to null.
        /// </summary>
        private static ExpandableDirectory comparisonSelector(object o)
        {
            return o as ExpandableDirectory;
        }


        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var selected = e.NewValue as ExpandableDirectory;
            // A null or foreign item, as when the selection is cleared, leaves the current choice
            // untouched.
            if (selected == null)
                return;
            currentSelection.Text = selected.FullPath;
            selectedFolder = selected.FullPath;
        }


        /// <summary>
        /// Keeps selectedFolder as chosen; closing either host raises parentClosed.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (currentPopup != null)
                currentPopup.IsOpen = false;
            if (currentWindow != null)
                currentWindow.Close();
        }


        /// <summary>
        /// The starting folder is restored before closing, so the task returns the path passed to
        /// Show.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            selectedFolder = initialFolder;
            if (currentWindow != null)
                currentWindow.Close();
            if (currentPopup != null)
                currentPopup.IsOpen = false;
        }
    }
}
