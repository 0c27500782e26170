/*
 * Keeps the list of spectrum groups shown in a grid and exposes the relay commands that the grid
 * and two charts bind to: averaging, adding or subtracting a pair of spectra, the Carron
 * algorithm, correlation against a selected group, and creating and removing groups or spectra.
 * The constructor pairs each command action with a can-execute predicate. Most predicates accept
 * either a SpectrumGroup, a SpectrumItem or the grid's SelectedItemHolder, and the actions that
 * follow read the same parameter. Results are added back as children: a pair result goes into the
 * first item's parent group, and averages go into one protected "Averages" group that is created
 * lazily and appended only if no group of that name exists. Group Ids are kept equal to their
 * index in Children, and removal by Id depends on that.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Infragistics.Windows.DataPresenter;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.Helpers;
using WpfComponents.BaseWpfDecorators;
using Torratra.Processing;

#endregion

namespace Torratra.ViewModels
{
    /// <summary>
    /// Children from ItemBase holds the groups; Groups and the two Unprotected lists are views over
    /// it.
    /// </summary>
    public class SpectrumViewModel : ItemBase<SpectrumGroup>
    {
        #region Constructor

        /// <summary>
        /// isLibrary only affects the names that AddLibraryGroup gives to new groups.
        /// </summary>
        public SpectrumViewModel(bool isLibrary)
        {
            Children = new ObservableCollection<SpectrumGroup>();
            ProgressBarShown = false;
            AverageSelectedSpectrumCommand = new RelayCommand<object>(AverageSelectedSpectrum,
                       CanAverageSelectedSpectrum);
            AverageSpectrumGroupCommand = new RelayCommand<object>(AverageSpectrumGroup,
                       CanAverageSpectrumGroup);
            UpdateSelectedGroupCommand = new RelayCommand<object>(UpdateSelectedGroup,
                       CanUpdateSelectedGroup);
            AddLibraryGroupCommand = new RelayCommand<object>(AddLibraryGroup,
                       CanAddLibraryGroup);
            RemoveSpectrumFromGroupCommand = new RelayCommand<object>(RemoveSpectrumFromGroup,
                       CanRemoveSpectrumFromGroup);
            DisplayReferenceSpectrumCommand = new RelayCommand<object>(DisplayReferenceSpectrum,
                    CanDisplayReferenceSpectrum);
            CarronAlgorithmCommand = new RelayCommand<object>(CarronAlgorithm, CanCarronAlgorithm);
            SubtractSpectraCommand = new RelayCommand<object>(SubtractSpectra, CanSubtractSpectra);
            // AddSpectra and NormalizeSubtract reuse the subtraction predicate, so all three pair
            // operations are enabled only when exactly two cells are selected.
            AddSpectraCommand = new RelayCommand<object>(AddSpectra, CanSubtractSpectra);
            NormalizeSubtractCommand = new RelayCommand<object>(NormalizeSubtract, CanSubtractSpectra);
            CorrelateCurrentItemsAgainstSelectedLibraryCommand = new RelayCommand<object>(CorrelateCurrentItemsAgainstSelectedLibrary, CanCorrelateCurrentItemsAgainstSelectedLibrary);
            _isLibrary = isLibrary;
            // Starts empty, so the correlation predicate returns false until something outside
            // this class fills the list.
            CurrentSpectrumItems = new List<SpectrumItem>();
            
        }

        /// <summary>
        /// When true, UpdateLibraryChart also plots a renamed copy of the last item in
        /// CurrentSpectrumItems.
        /// </summary>
        public bool OverlayCurrentCorrelation
        {
            get { return _overlayCurrentCorrelation; }
            set
            {
                _overlayCurrentCorrelation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When true, UpdateLibraryChart plots every selected item; when false, it plots only the
        /// last one.
        /// </summary>
        public bool OverlayLibrary
        {
            get { return _overlayLibrary; }
            set
            {
                _overlayLibrary = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Element 0 is the reference for correlation and the last element is the one overlaid on
        /// the library chart; with a single item, both are the same spectrum.
        /// </summary>
        public List<SpectrumItem> CurrentSpectrumItems { get; set; }

        public string Current
        {
            get { return _current; }
            set
            {
                _current = value;
                OnPropertyChanged();
            }
        }

        #endregion


        #region Properties

        /// <summary>
        /// Source name passed to SystemLogger.Exception by the handlers below.
        /// </summary>
        private const string Logger = "Torratra.ViewModels.SpectrumViewModel";

        #region Obs Collections (Union)

        public ObservableCollection<SpectrumGroup> Groups
        {
            get { return Children; }
        }

        /// <summary>
        /// Pairs a group with its name so a bound list can show the name and hand back the group.
        /// </summary>
        public class UgCollection
        {
            public SpectrumGroup UnprotectedGroup { get; set; }
            public string UnprotectedName { get; set; }
        }

        /// <summary>
        /// Builds a new collection on every read, filtered to groups whose Protected flag is false;
        /// this class raises no change notification for it, so a binding sees the groups as they
        /// were at the last read.
        /// </summary>
        public ObservableCollection<UgCollection> UnprotectedGroups
        {
            get
            {
                ObservableCollection<UgCollection> temp = new ObservableCollection<UgCollection>();
                foreach (SpectrumGroup spectrumGroup in Groups.Where(spectrumGroup => !spectrumGroup.Protected))
                {
                    temp.Add(new UgCollection
                    {
                        UnprotectedGroup = spectrumGroup,
                        UnprotectedName = spectrumGroup.GroupName
                    });
                }
                return temp;
            }
        }

        public ObservableCollection<string> UnprotectedGroupNames
        {
            get
            {
                ObservableCollection<string> temp = new ObservableCollection<string>();
                // Iterates a ToList snapshot of Children rather than the live collection.
                foreach (SpectrumGroup spectrumGroup in Children.ToList())
                {
                    if (!spectrumGroup.Protected)
                        temp.Add(spectrumGroup.GroupName);
                }
                return temp;
            }
        }
        #endregion

        /// <summary>
        /// The backing field is static, so every SpectrumViewModel reads and writes the same flag;
        /// the setter skips equal values, so assigning an unchanged value raises no notification.
        /// </summary>
        private static bool _progressBarShown;
        public bool ProgressBarShown
        {
            get { return _progressBarShown; }
            set
            {
                if (_progressBarShown == value)
                    return;
                _progressBarShown = value;
                OnPropertyChanged();
            }
        }

        public SpectrumItem DirectorySpectrumItem;
        public SpectrumGroup DirectorySpectrumGroup;

        /// <summary>
        /// Reset to 0 when the contents of Recent_Acquisitions or Averages are cleared.
        /// </summary>
        public int GroupChildCount { get; set; }

        /// <summary>
        /// Suffix for new group names; it increases by one per AddLibraryGroup call on this
        /// instance and is never reset, giving New_Group_0, New_Group_1 and so on.
        /// </summary>
        private int _count;
        private SpectrumGroup _selectedSpectrumGroup;

        /// <summary>
        /// Set by UpdateSelectedGroup; its Spectra receive the MatchScore values written by the
        /// correlation.
        /// </summary>
        public SpectrumGroup SelectedSpectrumGroup
        {
            get { return _selectedSpectrumGroup; }
            set
            {
                _selectedSpectrumGroup = value;
                OnPropertyChanged();
            }
        }

        private readonly CanExecuteFunctions _canExecuteFunctions = new CanExecuteFunctions();

        private bool _isLibrary;

        private bool _overlayCurrentCorrelation;
        private bool _overlayLibrary;
        private string _current;

        #endregion

        #region Methods

        #region Charting

        /// <summary>
        /// Both charts are assigned from outside; RemoveSpectrumFromGroup checks them for null, but
        /// DisplayReferenceSpectrum uses AcquisitionDataChart directly, so it must be set before
        /// that command runs.
        /// </summary>
        public DataCharts AcquisitionDataChart { get; set; }
        public DataCharts LibraryDataChart { get; set; }

        /// <summary>
        /// Replots the library chart from the grid selection; an empty selection leaves the chart
        /// as it was, because it is cleared only once at least one item is found.
        /// </summary>
        public void UpdateLibraryChart(object param)
        {
            try
            {
                List<SpectrumItem> selectedSpectrumItems =
                    ConvertViewItems.SelectedSpectrumItemsConverter(param);
                if (selectedSpectrumItems.Any())
                {
                    LibraryDataChart.ClearAllSeries();

                    if (OverlayLibrary)
                    {
                        foreach (SpectrumItem spectrumItem in selectedSpectrumItems)
                        {
                            LibraryDataChart.AddSeries(spectrumItem, XaxisTitles.Wavenumbers);
                        }
                    }
                    else
                    {
                        // Example: with three rows selected and OverlayLibrary false, only the
                        // third row's spectrum is drawn.
                        LibraryDataChart.AddSeries(selectedSpectrumItems.Last(), XaxisTitles.Wavenumbers);

                    }


                    if (OverlayCurrentCorrelation && CurrentSpectrumItems.Any())
                    {
                        var v = new SpectrumItem(CurrentSpectrumItems.Last());
                        // The suffix gives the overlay a series name distinct from a library
                        // spectrum that has the same name.
                        v.Name = v.Name + "_CorrelationItem";
                        LibraryDataChart.AddSeries(v, XaxisTitles.Wavenumbers);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the chart may be left cleared or only
                // partly repopulated.
                SystemLogger.Exception(Logger, "UpdateLibraryChart", ex);
            }
        }

        #endregion

        #region Processing

        /// <summary>
        /// Computes the Pearson coefficient between each spectrum of SelectedSpectrumGroup and
        /// CurrentSpectrumItems[0], rounds it to two decimals and stores it as a float in
        /// MatchScore. For example, 0.98765 becomes 0.99. The parameter is ignored. If an exception
        /// is thrown partway through, the spectra already processed keep their new scores.
        /// </summary>
        public void CorrelateCurrentItemsAgainstSelectedLibrary(object param)
        {
            try
            {
                SpectrumItem current = CurrentSpectrumItems[0];
                double corr;
                foreach (SpectrumItem spectrumItem in SelectedSpectrumGroup.Spectra)
                {
                    SpectralConvert.PearsonCorrelation((List<double>)spectrumItem, (List<double>)current, out corr);
                    spectrumItem.MatchScore = (float)Math.Round(corr, 2);
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(Logger, "CorrelateCurrentItemsAgainstSelectedLibrary", ex);
            }
        }

        public bool CanCorrelateCurrentItemsAgainstSelectedLibrary(object param)
        {
            bool temp = false;
            try
            {
                // The && order reads index 0 only after Any() succeeds; a null list or null group
                // Spectra throws inside the try, which is logged, and the method returns false.
                temp = CurrentSpectrumItems.Any() && CurrentSpectrumItems[0] != null
                         && SelectedSpectrumGroup != null
                         && SelectedSpectrumGroup.Spectra.Any();
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(Logger, "CanCorrelateCurrentItemsAgainstSelectedLibrary", ex);
            }
            return temp;
        }

        /// <summary>
        /// Requires two selected items, which the predicate ensures; the sum is named
        /// first_plus_second and added to the first item's parent group.
        /// </summary>
        public void AddSpectra(object param)
        {
            List<SpectrumItem> si = ConvertViewItems.SelectedSpectrumItemsConverter(param);
            SpectrumGroup group = si[0].Parent;
            SpectrumItem temp = ProfilerAlgorithms.AddSpectra(si[0], si[1]);
            temp.Name = si[0].Name + "_plus_" + si[1].Name;
            group.AddChild(temp);
        }

        public void SubtractSpectra(object param)
        {
            List<SpectrumItem> si = ConvertViewItems.SelectedSpectrumItemsConverter(param);
            SpectrumGroup group = si[0].Parent;
            // Operand order follows the selection order returned by the converter: the second
            // selected item is subtracted from the first.
            SpectrumItem temp = ProfilerAlgorithms.SubractSpectra(si[0], si[1]);
            temp.Name = si[0].Name + "_minus_" + si[1].Name;
            group.AddChild(temp);
        }

        public void NormalizeSubtract(object param)
        {
            List<SpectrumItem> si = ConvertViewItems.SelectedSpectrumItemsConverter(param);
            SpectrumGroup group = si[0].Parent;
            // SubtractionAtAboveMax receives the second selected item as its first argument and
            // the first selected item as its second; the result joins the first item's parent
            // group.
            SpectrumItem temp = ProfilerAlgorithms.SubtractionAtAboveMax(si[1], si[0], true);
            temp.Name = si[0].Name + "_minus_" + si[1].Name;
            group.AddChild(temp);
        }

        public void CarronAlgorithm(object param)
        {
            List<SpectrumItem> processedSpectra = new List<SpectrumItem>();
            SpectrumGroup p = param as SpectrumGroup;

            if (p != null)
            {
                // Copies the group's spectra into a separate list, so adding the result to p
                // afterwards does not change the list the algorithm received.
                processedSpectra.AddRange(p.Spectra);
                SpectrumItem temp = ProfilerAlgorithms.CarronAlgorithm(processedSpectra, true);
                p.AddChild(temp);
            }
        }

        /// <summary>
        /// Shared by both averaging methods and created on first use. Because it is protected, it
        /// never appears in UnprotectedGroups. Its constructor Id is replaced by AddChild with the
        /// group's index.
        /// </summary>
        private SpectrumGroup _averagesGroup;
        public void AverageSpectrumGroup(object param)
        {
            SpectrumGroup p = param as SpectrumGroup;

            if (p == null)
            {
                return;
            }

            if (_averagesGroup == null)
            {
                _averagesGroup = new SpectrumGroup(-2, "Averages", "N/A", true);
            }

            SpectrumItem average;
            // Averages the spectra of the passed group; CanAverageSpectrumGroup requires at least
            // two of them.
            SpectralConvert.AverageSpectrumGroup(p, out average);

            _averagesGroup.Protected = true;

            average.Intensities = average.Intensities;

            // Count is read before the new average is added, so the name reflects how many entries
            // the group held beforehand, e.g. Average-0 for the first average.
            average.Name = "Average-" + _averagesGroup.Count;
            average.AcquireDateTime = DateTime.Now;
            average.Comment = "Average of [" + p.Count + "]";
            _averagesGroup.AddChild(average);


            // Lookup is by trimmed name, not by reference, so an existing group named Averages
            // keeps this instance's group from being appended a second time.
            if (Has(_averagesGroup.GroupName) == -1)
                AddChild(_averagesGroup);

        }

        /// <summary>
        /// Builds a temporary group from the selected cells whose record is a SpectrumItem,
        /// averages it, and files the result in the shared Averages group the same way
        /// AverageSpectrumGroup does.
        /// </summary>
        public void AverageSelectedSpectrum(object param)
        {
            DataPresenterBase.SelectedItemHolder selectedItems = param as DataPresenterBase.SelectedItemHolder;
            // The temporary group is never added to Children; it exists only to feed
            // AverageSpectrumGroup.
            SpectrumGroup p = new SpectrumGroup(-1, "New_Group", "N/A", true);
            if (_averagesGroup == null)
            {
                _averagesGroup = new SpectrumGroup(-2, "Averages", "N/A", true);
            }

            if (selectedItems != null)
            {
                SelectedCellCollection multiSelectedItems = selectedItems.Cells;

                if (multiSelectedItems.Count > 0)
                {
                    for (int i = 0; i < multiSelectedItems.Count; i++)
                    {
                        DataRecord record = multiSelectedItems[i].Record;
                        // Cells whose record is not a SpectrumItem are skipped, but the comment
                        // below still counts every selected cell.
                        if (record.DataItem is SpectrumItem)
                        {
                            p.AddChild(new SpectrumItem(record.DataItem as SpectrumItem));
                        }
                    }
                }

                SpectrumItem average;
                SpectralConvert.AverageSpectrumGroup(p, out average);

                _averagesGroup.Protected = true;
                
                average.Intensities = average.Intensities;

                average.Name = "Average-" + _averagesGroup.Count;
                average.AcquireDateTime = DateTime.Now;
                average.Comment = "Average of [" + selectedItems.Cells.Count + "]";
                _averagesGroup.AddChild(average);

                if (Has(_averagesGroup.GroupName) == -1)
                    AddChild(_averagesGroup);

            }
        }

        #endregion

        #region Group Management

        /// <summary>
        /// Null is ignored. The new group's Id is the current child count, which equals its index
        /// after the Add; e.g. with three groups, the new one gets Id 3.
        /// </summary>
        public override void AddChild(SpectrumGroup group)
        {
            if (group == null)
                return;

            group.Id = ChildCount();

            Children.Add(group);

            ChildCount();
        }

        /// <summary>
        /// An out-of-range Id is ignored. After RemoveAt, the Ids are renumbered so they keep
        /// matching their indices; e.g. removing Id 1 from [0,1,2,3] turns the old 2 and 3 into 1
        /// and 2.
        /// </summary>
        public override void RemoveChild(int childId)
        {
            if (Children == null)
                return;

            if (childId < 0 || childId >= ChildCount())
                return;

            Children.RemoveAt(childId);

            // Re-sequence Ids
            for (int i = 0; i < ChildCount(); i++)
            {
                Child(i).Id = i;
            }
        }

        /// <summary>
        /// Returns the index of the first group whose name matches after trailing whitespace is
        /// trimmed on both sides, or -1; the comparison is case-sensitive and a null name throws.
        /// </summary>
        public int Has(string childName)
        {
            for (int i = 0; i < Groups.Count; i++)
            {
                if (Groups[i].GroupName.TrimEnd() == childName.TrimEnd())
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns null rather than throwing when there are no children or the Id is out of range.
        /// </summary>
        public override SpectrumGroup Child(int childId)
        {
            if (Children == null)
                return null;

            if (childId < 0 || childId >= ChildCount())
                return null;

            return Children[childId];
        }

        /// <summary>
        /// Sets Selected Group and if current spectrum items have been
        /// set, then correlate
        /// </summary>
        public void UpdateSelectedGroup(object param)
        {
            SpectrumGroup temp = param as SpectrumGroup;
            if (temp != null)
            {
                SelectedSpectrumGroup = temp;
                // A throwaway object is passed because both correlation methods ignore their
                // parameter.
                if (CanCorrelateCurrentItemsAgainstSelectedLibrary(new object()))
                {
                    CorrelateCurrentItemsAgainstSelectedLibrary(new object());
                }
            }
        }

        /// <summary>
        /// The group is added to the view model passed as the parameter, while its name comes from
        /// this instance's _isLibrary flag and _count; e.g. the third call on a library model adds
        /// New_Library_2.
        /// </summary>
        public void AddLibraryGroup(object param)
        {
            SpectrumViewModel p = param as SpectrumViewModel;
            if (p == null)
            {
                return;
            }

            SpectrumGroup temp = _isLibrary == true
                                ? new SpectrumGroup(-1, "New_Library_" + _count, "N/A", true)
                                : new SpectrumGroup(-1, "New_Group_" + _count, "N/A", true);
            _count++;
            p.AddChild(temp);
        }

        /// <summary>
        /// Handles three cases: a single selected group cell, a single selected spectrum cell, and
        /// several selected cells. The method is async void, so callers continue as soon as the
        /// first dialog is shown.
        /// </summary>
        public async void RemoveSpectrumFromGroup(object param)
        {
            DataPresenterBase.SelectedItemHolder p = param as DataPresenterBase.SelectedItemHolder;
            if (p == null)
            {
                return;
            }

            SpectrumGroup selectedGroup = new SpectrumGroup(-1, "New_Group", "N/A", true);
            SelectedCellCollection items = p.Cells;
            if (items.Count == 1)
            {
                if (items[0].Record.DataItem is SpectrumGroup)
                {
                    selectedGroup = items[0].Record.DataItem as SpectrumGroup;

                    // Clear out contents, but not group
                    if (selectedGroup.GroupName == "Recent_Acquisitions" || selectedGroup.GroupName == "Averages")
                    {
                        GroupChildCount = 0;
                        var mySettings = new MetroDialogSettings
                        {
                            AnimateShow = true,
                            AffirmativeButtonText = "Remove All"
                        };

                        // The dialog is owned by the application's main window cast to
                        // MetroWindow; any answer other than Affirmative cancels.
                        var r = await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "Remove Group Contents", "Remove all items from '" + selectedGroup.GroupName + "' group?", MessageDialogStyle.AffirmativeAndNegative, mySettings);

                        if (r != MessageDialogResult.Affirmative)
                            return;

                        try
                        {
                            selectedGroup.ClearSpectra();
                        }
                        catch (Exception ex)
                        {
                            // A failure to clear is recorded with CODE_300, and the charts are
                            // still cleared below.
                            ERR error = new ERR(false);
                            error.SetError(ErrorCodeEnum.CODE_300);
                            error.LogException(ex);
                        }

                        if (LibraryDataChart != null)
                        {
                            LibraryDataChart.ClearAllSeries();
                            LibraryDataChart.ClearChartAxes();
                        }

                        if (AcquisitionDataChart != null)
                        {
                            AcquisitionDataChart.ClearAllSeries();
                            AcquisitionDataChart.ClearChartAxes();
                        }

                        return;
                    }

                    // Do normal delete stuff
                    if (selectedGroup.Spectra.Count > 0)
                    {
                        var mySettings = new MetroDialogSettings
                        {
                            AnimateShow = true,
                            AffirmativeButtonText = "Remove"
                        };

                        var r = await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "Remove Group", "Remove group and all contained items?", MessageDialogStyle.AffirmativeAndNegative, mySettings);

                        if (r != MessageDialogResult.Affirmative)
                            return;
                    }
                    // Removing by Id works because AddChild and RemoveChild keep each Id equal to
                    // its index.
                    RemoveChild(selectedGroup.Id);


                    if (LibraryDataChart != null)
                    {
                        LibraryDataChart.ClearAllSeries();
                        LibraryDataChart.ClearChartAxes();
                    }

                    if (AcquisitionDataChart != null)
                    {
                        AcquisitionDataChart.ClearAllSeries();
                        AcquisitionDataChart.ClearChartAxes();
                    }

                }
                else
                {
                    SpectrumItem l = items[0].Record.DataItem as SpectrumItem;
                    if (l != null)
                    {
                        // Removing the only spectrum of an ordinary group removes the whole group,
                        // e.g. a group with one spectrum disappears; the two special groups are
                        // kept even when left empty.
                        if (l.Parent.Count == 1 &&
                           l.Parent.GroupName != "Recent_Acquisitions" &&
                           l.Parent.GroupName != "Averages")
                        {
                            RemoveChild(l.Parent.Id);
                        }
                        else
                        {
                            l.Parent.RemoveChildWithId(l.Id);
                            // Modified is set only on this path, where the group itself survives.
                            l.Parent.Modified = true;
                        }

                        if (LibraryDataChart != null)
                        {
                            LibraryDataChart.ClearAllSeries();
                            LibraryDataChart.ClearChartAxes();
                        }

                        if (AcquisitionDataChart != null)
                        {
                            AcquisitionDataChart.ClearAllSeries();
                            AcquisitionDataChart.ClearChartAxes();
                        }

                    }
                }
            }
            else
            {
                // The multi-cell path shows no dialog and leaves both charts unchanged.
                int max = items.Count;
                for (int i = 0; i < max; i++)
                {
                    SpectrumItem s = items[0].Record.DataItem as SpectrumItem;
                    if (s != null)
                    {
                        s.Parent.RemoveChildWithId(s.Id);
                    }
                }
            }

            GC.Collect();
        }

        #endregion

        #region Spectrum Management

        /// <summary>
        /// Plots the item's reference intensities as a new series on the acquisition chart; the
        /// first wavenumber is copied only for calibrated items, otherwise the new item keeps its
        /// default.
        /// </summary>
        private void DisplayReferenceSpectrum(object param)
        {
            SpectrumItem p = param as SpectrumItem;
            if (p == null)
            {
                return;
            }

            AcquisitionDataChart.ClearAllSeries();

            // Reset
            SpectrumItem q = new SpectrumItem {Intensities = new List<float>()};
            q.Intensities = p.RefIntensities;
            if (p.Calibrated)
            {
                q.FirstWavenumber = p.FirstWavenumber;
            }
            AcquisitionDataChart.AddSeries(q, XaxisTitles.Wavenumbers);
        }

        #endregion

        public void DragDropSpectrum(object param)
        {
            string[] strings = param as string[];
            if (strings != null)
            {
                foreach (string x in strings)
                {
                }
            }
        }

        #endregion

        #region Commands

        public RelayCommand<object> AverageSelectedSpectrumCommand { get; set; }
        /// <summary>
        /// A group passed directly is refused; a selection is accepted only with at least two
        /// cells, none of whose records is a SpectrumGroup. For example, two spectrum rows enable
        /// it, but a single row or any group row does not.
        /// </summary>
        private bool CanAverageSelectedSpectrum(object o)
        {
            if (o is SpectrumGroup)
                return false;

            DataPresenterBase.SelectedItemHolder items = o as DataPresenterBase.SelectedItemHolder;

            if (items == null)
            {
                return false;
            }

            SelectedCellCollection c = items.Cells;

            if (c.Count > 1)
            {
                return c.Cast<Cell>().All(t => (t.Record.DataItem as SpectrumGroup) == null);
            }
            return false;
        }

        public RelayCommand<object> AverageSpectrumGroupCommand { get; set; }
        /// <summary>
        /// Enabled only for a group with at least two members, which is what the averaging needs.
        /// </summary>
        private bool CanAverageSpectrumGroup(object o)
        {
            SpectrumGroup p = o as SpectrumGroup;
                        
            return p != null && p.Count > 1; 
        }

        public RelayCommand<object> UpdateSelectedGroupCommand { get; set; }
        private bool CanUpdateSelectedGroup(object o)
        {
            return o is SpectrumGroup; 
        }

        public RelayCommand<object> AddLibraryGroupCommand { get; set; }
        private bool CanAddLibraryGroup(object o)
        {
            // Always enabled; AddLibraryGroup itself ignores parameters that are not a
            // SpectrumViewModel.
            return true;
        }

        public RelayCommand<object> RemoveSpectrumFromGroupCommand { get; set; }
        private bool CanRemoveSpectrumFromGroup(object o)
        {
            // Delegates to the shared multi-select grid check, passing true as its flag.
            return _canExecuteFunctions.CanMultiSelectGridExecute(o, true);
        }


        public RelayCommand<object> DisplayReferenceSpectrumCommand { get; set; }
        private bool CanDisplayReferenceSpectrum(object o)
        {
            SpectrumItem s = o as SpectrumItem;
            if (s == null)
            {
                return false;
            }
            // Enabled only when the item carries reference intensities to plot.
            return s.RefIntensities != null;
        }

        public RelayCommand<object> CarronAlgorithmCommand { get; set; }
        /// <summary>
        /// Requires at least two spectra that all match the first in FirstWavenumber and
        /// IntensitiesCount. For example, three spectra of 1024 points starting at the same
        /// wavenumber pass, while adding a 512-point spectrum disables the command. The loop also
        /// compares the first spectrum with itself at i = 0.
        /// </summary>
        private bool CanCarronAlgorithm(object o)
        {
            SpectrumGroup p = o as SpectrumGroup;
            if (p != null && p.Count > 1)
            {
                for (int i = 0; i < p.Spectra.Count; i++)
                {
                    int f = p.Spectra[0].FirstWavenumber;
                    int e = p.Spectra[0].IntensitiesCount;
                    if ((p.Spectra[i].FirstWavenumber != f) || (p.Spectra[i].IntensitiesCount != e))
                        return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        public RelayCommand<object> SubtractSpectraCommand { get; set; }
        /// <summary>
        /// Requires exactly two selected cells and then the shared multi-select check with false as
        /// its flag.
        /// </summary>
        private bool CanSubtractSpectra(object o)
        {
            DataPresenterBase.SelectedItemHolder parameter = o as DataPresenterBase.SelectedItemHolder;

            if (parameter == null)
            {
                return false;
            }

            SelectedCellCollection g = parameter.Cells;

            if (g == null || g.Count != 2)
            {
                return false;
            }
            return _canExecuteFunctions.CanMultiSelectGridExecute(o, false);
        }

        public RelayCommand<object> AddSpectraCommand { get; set; }
        public RelayCommand<object> NormalizeSubtractCommand { get; set; }
        /// <summary>
        /// Enabled by CanCorrelateCurrentItemsAgainstSelectedLibrary, the same test
        /// UpdateSelectedGroup applies before it correlates.
        /// </summary>
        public RelayCommand<object> CorrelateCurrentItemsAgainstSelectedLibraryCommand { get; set; }
        #endregion
    }
}
