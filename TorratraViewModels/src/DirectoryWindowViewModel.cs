namespace Torratra.ViewModels
{
    #region NAMESPACE

    using DataTypes;
    using Helpers;
    using Infragistics.Windows.DataPresenter;
    using MahApps.Metro.Controls;
    using MahApps.Metro.Controls.Dialogs;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    #endregion NAMESPACE

    /// <summary>
    /// Copies selected spectra into groups chosen in the directory window; the view fills in the
    /// control references.
    /// </summary>
    public class DirectoryWindowViewModel
    {
        #region DIRECTORY PROPERTIES

        public object SpectraToCopy { get; set; }
        public ObservableCollection<SpectrumGroup> AcquisitionGroups { get; set; }
        public ObservableCollection<SpectrumGroup> LocalLibraryGroups { get; set; }
        public List<SpectrumGroup> GroupsCopyingTo { get; set; }
        public TabItem AcquisitionTabItem { get; set; }
        public TabItem LocalLibraryTabItem { get; set; }
        public ListBox AcquisitionListBox { get; set; }
        public ListBox LocalLibraryListBox { get; set; }
        public TabControl TabControl { get; set; }
        public IList CurrentlySelectedItems { get; set; }

        #endregion DIRECTORY PROPERTIES

        //=============================================================================
        // CONTROL PROPERTIES
        //=============================================================================
        #region CONTROL PROPERTIES

        /// <summary>
        ///     Acquisition group visibility.
        /// </summary>
        public bool AcquisitionTabVisibility
        {
            // Reading this property also selects the tab, so a binding evaluation changes the
            // selection.
            get
            {
                if (AcquisitionGroups.Count <= 0) return false;
                AcquisitionTabItem.IsSelected = true;
                return true;
            }
        }

        /// <summary>
        ///     Local library group visibility.
        /// </summary>
        public bool LocalLibraryTabVisibility
        {
            get
            {
                if (LocalLibraryGroups.Count <= 0) return false;
                LocalLibraryTabItem.IsSelected = true;
                return true;
            }
        }

        #endregion CONTROL PROPERTIES

        //=============================================================================
        // DIRECTORY METHODS
        //=============================================================================
        #region DIRECTORY METHODS

        /// <summary>
        ///     Copies spectrum/spectra from current tab's listbox to the selected group in the treeview.
        /// </summary>
        public async void CopySpectraToGroups()
        {
            // Set CurrentlySelectedItems to the currently selected items in the listbox
            if (TabControl.SelectedIndex == 0) CurrentlySelectedItems = AcquisitionListBox.SelectedItems;
            // Index 0 is the acquisition tab and index 1 the local library; with any other index
            // the last selection is kept.
            if (TabControl.SelectedIndex == 1) CurrentlySelectedItems = LocalLibraryListBox.SelectedItems;

            // The as cast gives null unless SelectedItems is an ObservableCollection<object>, and
            // the query then throws.
            GroupsCopyingTo = (from SpectrumGroup selectedGroup in (CurrentlySelectedItems as ObservableCollection<object>) select selectedGroup).ToList();

            var items = new List<SpectrumItem>();
            // Without a DataPresenter selection holder, items stays empty and groups receive
            // nothing.
            var holder = SpectraToCopy as DataPresenterBase.SelectedItemHolder;
            if (holder != null)
            {
                var cells = holder.Cells;
                // If we select one spectrum
                if (cells.Count == 1)
                {
                    // A single selected group row stands for all the spectra it holds.
                    var group = cells[0].Record.DataItem as SpectrumGroup;
                    // And it's a group, we want to copy the spectra within
                    if (group != null) items.AddRange(group.Spectra);
                    // Otherwise we add the single spectrum
                    else items.Add(cells[0].Record.DataItem as SpectrumItem);
                }
                // If multiple spectra are selected, add them to the list
                else
                {
                    items.AddRange(from Cell t in cells select t.Record.DataItem as SpectrumItem);
                }
            }

            // Copy list of items to the selected group(s)...
            foreach (var group in GroupsCopyingTo)
            {
                // These two group names are refused; the other selected groups are still
                // processed.
                if (group.GroupName == "Recent_Acquisitions" || group.GroupName == "Averages")
                {
                    var msds = new MetroDialogSettings { AnimateShow = true };
                    // Each refused group shows its own dialog and waits for it to be closed before
                    // the loop continues.
                    await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Access Denied", "Cannot Copy Into " + group.GroupName, MessageDialogStyle.Affirmative, msds);
                }
                else
                {
                    // Deep copy the items before passing them to the groups
                    foreach (var copy in from item in items select new SpectrumItem(item)) group.AddChild(copy);
                }
            }
        }

        #endregion DIRECTORY METHODS
    }
}
