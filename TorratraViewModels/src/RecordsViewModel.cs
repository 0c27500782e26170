/*
 * Drives loading, saving and report export of spectra through relay commands that share one
 * RecordHandler and one ReportGenerator. Each load fills RecordHandler.OpenFileList, from a dialog
 * or a caller's list, then clears and refills RecordHandler.LoadedGroups by file extension. The
 * results are then arranged: single spectra gather in one combined group, and multi-spectrum files
 * become groups of their own, added to a SpectrumViewModel or an existing group. Save and report
 * commands turn the grid's selected cells into a group or a list of spectra, show a dialog and
 * write to the path the handler stored in LastSaveFilePath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Torratra.DataTypes;
using Torratra.Helpers;
using Torratra.Records;

namespace Torratra.ViewModels
{
    public class RecordsViewModel : INotifyPropertyChanged
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Both helpers are created once and shared by every command. LoadFileCommand gets no
        /// CanExecute predicate, while the other three commands are gated by the predicates below.
        /// </summary>
        public RecordsViewModel()
        {
            RecordHandler = new RecordHandler();
            ReportGenerator = new ReportGenerator();

            // RELAYCOMMAND INSTANTIATION
            LoadFileCommand = new RelayCommand<object>(LoadFile);
            LoadFileIntoGroupCommand = new RelayCommand<object>(LoadFileIntoGroup, CanLoadFileIntoGroup);
            SaveFileCommand = new RelayCommand<object>(SaveFile, CanSaveFile);
            GenerateReportCommand = new RelayCommand<object>(GenerateReport, CanGenerateReport);
        }
        /// <summary>
        /// Holds the multi-select grid check that CanSaveFile and CanGenerateReport delegate to.
        /// </summary>
        private readonly CanExecuteFunctions _canExecuteFunctions = new CanExecuteFunctions();
        
        #endregion
        
        #region PROPERTIES
        
        private bool _loadingProgressBar;
        public bool LoadingProgressBar
        {
            get
            {
                return _loadingProgressBar;
            }
            set
            {
                // Called without a name, so the event carries a null property name, which WPF
                // bindings treat as all properties of this object having changed.
                _loadingProgressBar = value; OnPropertyChanged();
            }
        }
        public RecordHandler RecordHandler { get; set; }
        public ReportGenerator ReportGenerator { get; set; }

        /// <summary>
        /// Incremented each time a load adds a non-empty combined group of single spectra.
        /// </summary>
        public int SinglesGroupCounter { get; set; } = 0;

        #endregion

        #region RELAYCOMMANDS 

        // FILE LOADER
        public RelayCommand<object> LoadFileCommand { get; private set; }
        /// <summary>
        /// Expects the target SpectrumViewModel as the command parameter; when it is missing, the
        /// files are still read but nothing is added to any view.
        /// </summary>
        private async void LoadFile(object param)
        {
            SpectrumViewModel spectrumVm = param as SpectrumViewModel;
            ERR err = new ERR(false);

            // LOAD FILES
            err = RecordHandler.OpenFileDialog(err);

            // CLEAR LIST   
            if (RecordHandler.LoadedGroups == null) RecordHandler.LoadedGroups =
                new List<List<SpectrumItem>>();
            // Cleared so LoadedGroups holds only this batch, since the loop below pairs its
            // entries with groupNames by index.
            RecordHandler.LoadedGroups.Clear();
            List<string> groupNames = new List<string>();

            // LOOP THROUGH OPENFILELIST
            foreach (string filePath in RecordHandler.OpenFileList)
            {
                // DETERMINE SUBMITTED FILE EXTENSION
                string fileExt = Path.GetExtension(filePath);

                // Extensions are matched as Path.GetExtension returns them, case included, so a
                // file named a.SPC or with any other extension falls through without being read.
                switch (fileExt)
                {
                    // rmn
                    case ".rmn":
                        err = await RecordHandler.LoadRmn(err, filePath);
                        break;
                    // spc
                    case ".spc":
                        err = await RecordHandler.LoadSpc(err, filePath);
                        break;
                    // txt
                    case ".txt":
                        err = await RecordHandler.LoadAsciiXy(err, filePath);
                        break;
                    // lib
                    case ".lib":
                        err = await RecordHandler.LoadDotLib(err, filePath);
                        break;
                }

                // A path is recorded only when the load grew LoadedGroups past the names collected
                // so far, so groupNames[i] stays the file behind LoadedGroups[i] even when a file
                // was skipped or added nothing.
                if (RecordHandler.LoadedGroups.Count > groupNames.Count) groupNames.Add(filePath);
            }

            // ADD SPECTRUM GROUP TO SPECTRUM VM
            if (spectrumVm is null || groupNames.Count <= 0)
            {
                // Nothing to display: either there is no target view model or no file produced a
                // group.
                return;
            }

            // Default container for files that yielded a single spectrum. With one loaded group
            // from C:\data\a.spc it is renamed a.spc; with groups from C:\data\a.spc and
            // C:\data\b.lib it is replaced by COMBINED_from_C:\data, with C:\data as its path.
            SpectrumGroup singlesGroup = new SpectrumGroup(-1, "New_Group", "N/A", true);

            // DETERMINE WHETHER GROUP OR RECENT 
            if (RecordHandler.LoadedGroups.Count == 1)
                singlesGroup.GroupName = Path.GetFileName(groupNames[0]);
            else singlesGroup = new SpectrumGroup(-1,
                "COMBINED_from_" + Path.GetDirectoryName(groupNames[0]),
                Path.GetDirectoryName(groupNames[0]), true);

            // LOOP THROUGH LOADED GROUPS LIST 
            for (int index = 0; index < RecordHandler.LoadedGroups.Count; index++)
            {
                // Created for every loaded group but added to the view only when that group holds
                // more than one spectrum; it is named after the file without its extension and
                // located in the file's directory.
                SpectrumGroup groupSg = new SpectrumGroup(-1,
                    Path.GetFileNameWithoutExtension(groupNames[index]),
                    Path.GetDirectoryName(groupNames[index]), true);

                // ADD SINGLE SPECTRUM
                if (RecordHandler.LoadedGroups[index].Count == 1)
                {
                    // A one-spectrum file contributes its spectrum to the combined group instead
                    // of getting a group of its own.
                    singlesGroup.AddChild(RecordHandler.LoadedGroups[index][0]);
                }
                // ADD GROUP
                else
                {
                    foreach (SpectrumItem itemSi in RecordHandler.LoadedGroups[index])
                    {
                        // Reparented before adding, so the item's Parent is the per-file group
                        // that now holds it.
                        itemSi.Parent = groupSg;
                        groupSg.AddChild(itemSi);
                    }
                    spectrumVm.AddChild(groupSg);
                }
            }

            // DETERMINE TO ADD COMBINED TO SPECTRUMVM
            if (singlesGroup.Count > 0)
            {
                // Added only when at least one single-spectrum file fed it, so a load made only of
                // multi-spectrum files adds no empty combined group.
                spectrumVm.AddChild(singlesGroup);
                SinglesGroupCounter++;
            }
        }
        /// <summary>
        /// Follows the same flow as LoadFile, but takes its paths and target view model from the
        /// caller instead of a dialog and a command parameter.
        /// </summary>
        public async void LoadFileOnStartup(SpectrumViewModel spectrumVm, List<string> pathsList)
        {
            ERR err = new ERR(false);

            // SET OPENFILELIST
            RecordHandler.OpenFileList = pathsList;

            // CLEAR LIST   
            if (RecordHandler.LoadedGroups == null) RecordHandler.LoadedGroups =
                new List<List<SpectrumItem>>();
            RecordHandler.LoadedGroups.Clear();
            List<string> groupNames = new List<string>();

            // LOOP THROUGH OPENFILELIST
            foreach (string filePath in RecordHandler.OpenFileList)
            {
                // Unlike LoadFile, every path is added to groupNames before it is read, whether or
                // not it produces a group.
                groupNames.Add(filePath);

                // DETERMINE SUBMITTED FILE EXTENSION
                string fileExt = Path.GetExtension(filePath);

                switch (fileExt)
                {
                    // rmn
                    case ".rmn":
                        err = await RecordHandler.LoadRmn(err, filePath);
                        break;
                    // spc
                    case ".spc":
                        err = await RecordHandler.LoadSpc(err, filePath);
                        break;
                    // txt
                    case ".txt":
                        err = await RecordHandler.LoadAsciiXy(err, filePath);
                        break;
                    // lib
                    case ".lib":
                        err = await RecordHandler.LoadDotLib(err, filePath);
                        break;
                }
            }

            // ADD SPECTRUM GROUP TO SPECTRUM VM
            if (spectrumVm is null || groupNames.Count <= 0)
            {
                return;
            }

            SpectrumGroup singlesGroup = new SpectrumGroup(-1, "New_Group", "N/A", true);

            // DETERMINE WHETHER GROUP OR RECENT 
            if (RecordHandler.LoadedGroups.Count == 1)
                singlesGroup.GroupName = Path.GetFileName(RecordHandler.OpenFileList[0]);
            else singlesGroup = new SpectrumGroup(-1,
                "COMBINED_from_" + Path.GetDirectoryName(groupNames[0]),
                Path.GetDirectoryName(groupNames[0]), true);

            // LOOP THROUGH LOADED GROUPS LIST 
            for (int index = 0; index < RecordHandler.LoadedGroups.Count; index++)
            {
                SpectrumGroup groupSg = new SpectrumGroup(-1,
                    Path.GetFileNameWithoutExtension(groupNames[index]),
                    Path.GetDirectoryName(groupNames[index]), true);

                // ADD SINGLE SPECTRUM
                if (RecordHandler.LoadedGroups[index].Count == 1)
                {
                    singlesGroup.AddChild(RecordHandler.LoadedGroups[index][0]);
                }
                // ADD GROUP
                else
                {
                    foreach (SpectrumItem itemSi in RecordHandler.LoadedGroups[index])
                    {
                        itemSi.Parent = groupSg;
                        groupSg.AddChild(itemSi);
                    }
                    spectrumVm.AddChild(groupSg);
                }
            }

            // DETERMINE TO ADD COMBINED TO SPECTRUMVM
            if (singlesGroup.Count > 0)
            {
                spectrumVm.AddChild(singlesGroup);
                SinglesGroupCounter++;
            }
        }
        /// <summary>
        /// Loads dialog-selected files and appends every spectrum they yield, flattened across
        /// files, to the SpectrumGroup passed in. A parameter that is not a group returns before
        /// the dialog opens.
        /// </summary>
        public async void LoadFileIntoGroup(object param)
        {
            // CHECK TYPE
            SpectrumGroup spectrumGroup = param as SpectrumGroup;
            if (spectrumGroup == null) return;

            // LOAD FILES
            ERR err = new ERR(false);
            err = RecordHandler.OpenFileDialog(err);

            // CLEAR LIST   
            if (RecordHandler.LoadedGroups == null) RecordHandler.LoadedGroups =
                new List<List<SpectrumItem>>();
            RecordHandler.LoadedGroups.Clear();

            // LOOP THROUGH OPENFILELIST
            foreach (string filePath in RecordHandler.OpenFileList)
            {
                // DETERMINE SUBMITTED FILE EXTENSION
                string fileExt = Path.GetExtension(filePath);

                switch (fileExt)
                {
                    // rmn
                    case ".rmn":
                        err = await RecordHandler.LoadRmn(err, filePath);
                        break;
                    // spc
                    case ".spc":
                        err = await RecordHandler.LoadSpc(err, filePath);
                        break;
                    // txt
                    case ".txt":
                        err = await RecordHandler.LoadAsciiXy(err, filePath);
                        break;
                    // lib
                    case ".lib":
                        err = await RecordHandler.LoadDotLib(err, filePath);
                        break;
                }
            }

            // ADD TO LOADED GROUP
            foreach (SpectrumItem si in RecordHandler.LoadedGroups.SelectMany(t => t))
            {
                // Each item is reparented to the target group, so spectra from multi-spectrum
                // files keep no per-file grouping here.
                si.Parent = spectrumGroup;
                spectrumGroup.AddChild(si);
            }
        }
        public RelayCommand<object> LoadFileIntoGroupCommand { get; set; }
        /// <summary>
        /// Enables the command only when the parameter is a SpectrumGroup, the same test
        /// LoadFileIntoGroup repeats on entry.
        /// </summary>
        private bool CanLoadFileIntoGroup(object o)
        {
            return o is SpectrumGroup;
        }

        // FILE SAVER
        public RelayCommand<object> SaveFileCommand { get; set; }
        /// <summary>
        /// Expects the grid's selected-item holder. One selected cell saves that group or spectrum
        /// on its own. Several cells are bundled into a new group and saved as a batch into a newly
        /// created folder.
        /// </summary>
        private async void SaveFile(object param)
        {
            // DECLARE ERR
            ERR err = new ERR(false);

            // CHECK TYPE
            DataPresenterBase.SelectedItemHolder itemHolder = param as DataPresenterBase.SelectedItemHolder;

            if (itemHolder == null) return;

            // DECLARE
            SpectrumGroup selectedGroup = new SpectrumGroup(-1, "New_Group", "N/A", true);

            // In the single-cell branch at most one of selectedGroup and selectedSpectrumItem is
            // non-null, and that decides below whether a group or a single item is saved.
            SpectrumItem selectedSpectrumItem;

            // GRAB PARAM CELLS
            SelectedCellCollection paramCells = itemHolder.Cells;

            if (paramCells == null) return;
            bool isMulti = false;

            // DETERMINE WHETHER SAVING A SPECTRUM GROUP OR JUST A SPECTRUM 
            if (paramCells.Count == 1)
            {
                // CHECK FOR TYPE
                if (paramCells[0].Record.DataItem is SpectrumGroup)
                {
                    // GRAB GROUP
                    selectedGroup = paramCells[0].Record.DataItem as SpectrumGroup;
                    selectedSpectrumItem = null;
                }
                else
                {
                    // GRAB SPECTRUM
                    selectedSpectrumItem = paramCells[0].Record.DataItem as SpectrumItem;
                    selectedGroup = null;
                }
            }
            else
            {
                // Names must be unique within a batch: the first repeated name shows a dialog and
                // returns before anything is saved. Cells whose data item is not a SpectrumItem
                // are dropped, and several selected cells of one row yield the same name, which
                // also counts as a duplicate.
                List<string> checkDuplicatesList = new List<string>();
                // GRAB GROUP
                foreach (SpectrumItem item in paramCells.Cast<Cell>().Select(t => t.Record.DataItem).OfType<SpectrumItem>())
                {
                    if (checkDuplicatesList.Contains(item.Name))
                    {
                        MetroDialogSettings settings = new MetroDialogSettings {AnimateShow = true};
                        await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow,
                                "Batch Save Failed",
                                "Duplicate Entries Found.\n\n" + "[ " +
                                item.Name + " ]" +
                                "\n\nPlease Rename Entries or Save Group(Multi-File).",
                                MessageDialogStyle.Affirmative, settings);
                        return;
                    }
                    selectedGroup.AddChild(item);
                    checkDuplicatesList.Add(item.Name);
                }
                // Marks the save as a batch, which creates the target folder below and is passed
                // on to RecordHandler.SaveFile.
                isMulti = true;
                selectedSpectrumItem = null;
            }

            // DETERMINE IF SAVING A GROUP OR A SINGLE ITEM
            if (selectedGroup != null)
            {
                // For the group named RECENT_ACQUISITIONS, matched case-insensitively through
                // ToUpper, the dialog gets Acquisitions; any other group passes its own name.
                RecordHandler.ObjectToSave = selectedGroup;
                // SETTING GROUP_NEW TO DEFAULT ON WINDOW
                string initialDirPath = selectedGroup.GroupName.ToUpper() == "RECENT_ACQUISITIONS"
                    ? "Acquisitions"
                    : selectedGroup.GroupName;

                // SHOW SAVE FILE DIALOGUE AS DETERMINED BY FILE EXTENSION
                err = RecordHandler.SaveFileDialog(err, initialDirPath);

                // SET GROUP FILE PATH
                if (err.IsAnError == false)
                {
                    // Only after a successful dialog does the group take the directory of the
                    // chosen file as its GroupFilePath.
                    string lastFilePath = Path.GetDirectoryName(RecordHandler.LastSaveFilePath);
                    selectedGroup.GroupFilePath = lastFilePath;
                }
            }
            else
            {
                // SAVING SINGLE ITEM //
                RecordHandler.ObjectToSave = selectedSpectrumItem;
                // selectedSpectrumItem is null when the single selected record is neither a group
                // nor a spectrum; that sets ErrorNullParameter, and the method returns without a
                // dialog.
                if (selectedSpectrumItem != null)
                    err = RecordHandler.SaveFileDialog(err, selectedSpectrumItem.Name);
                else err.SetError(ErrorCodeEnum.ErrorNullParameter);
            }

            // SAVE THE FILE
            if (err.IsAnError == true) return;

            string groupFilePath = RecordHandler.LastSaveFilePath;
            string lastDirPath = Path.GetDirectoryName(groupFilePath);

            // For a batch, a folder named after the chosen file without its extension is created
            // beside it: choosing C:\out\batch.spc creates C:\out\batch. CreateDirectory leaves an
            // existing folder as it is.
            if (isMulti)
            {
                // GetDirectoryName returns null for a root path, and then nothing is saved.
                if (lastDirPath == null) return;
                string initialFileName = Path.GetFileNameWithoutExtension(groupFilePath);
                lastDirPath = Path.Combine(lastDirPath, initialFileName);
                Directory.CreateDirectory(lastDirPath);
            }
            err = await RecordHandler.SaveFile(err, isMulti);
            // Save errors are logged rather than shown in a dialog.
            if (err.IsAnError == true) err.LogError();
        }
        /// <summary>
        /// Disabled when the parameter is not a selected-item holder or holds no cells; otherwise
        /// the shared multi-select check decides.
        /// </summary>
        public bool CanSaveFile(object o)
        {
            DataPresenterBase.SelectedItemHolder itemHolder = o as DataPresenterBase.SelectedItemHolder;

            // CHECK TYPE
            if (itemHolder == null) return false;
            // GRAB PARAM CELLS
            SelectedCellCollection paramCells = itemHolder.Cells;

            if (paramCells == null || paramCells.Count < 1) return false;
            _ = paramCells[0].Record.DataItem;
            return _canExecuteFunctions.CanMultiSelectGridExecute(o, false);
        }

        // REPORT SAVER
        public RelayCommand<object> GenerateReportCommand { get; set; }
        /// <summary>
        /// Resolves the selection to a list of spectra and a suggested file name, then asks for a
        /// target path. Only when that dialog succeeds is one PDF written for all the spectra, to
        /// the path it stored in LastSaveFilePath.
        /// </summary>
        private void GenerateReport(object param)
        {
            // CHECK TYPE
            DataPresenterBase.SelectedItemHolder itemHolder = param as DataPresenterBase.SelectedItemHolder;
            if (itemHolder == null)
                return;

            // GRAB PARAM CELLS
            SelectedCellCollection paramCells = itemHolder.Cells;
            if (paramCells == null || paramCells.Count < 1)
                return;

            List<SpectrumItem> spectra = new List<SpectrumItem>();
            // Fallback name, kept when the selection offers no group or spectrum to name the
            // report after.
            string initialFileName = "Report";

            // SINGLE ITEM
            if (paramCells.Count == 1)
            {
                // grab data item
                object groupSpectra = paramCells[0].Record.DataItem;

                // group
                if (groupSpectra is SpectrumGroup)
                {
                    // A selected group contributes all its spectra and gives the report its name.
                    spectra.AddRange(((SpectrumGroup)groupSpectra).Spectra);
                    initialFileName = ((SpectrumGroup)groupSpectra).GroupName;
                }
                // individual
                else if (groupSpectra is SpectrumItem)
                {
                    spectra.Add((SpectrumItem)groupSpectra);
                    initialFileName = ((SpectrumItem)groupSpectra).Name;
                }
            }
            // MULTI-SELECT
            else if (paramCells.Count > 1)
            {
                // grab data item
                object groupSpectra = paramCells[0].Record.DataItem;

                // determine filename
                if (groupSpectra is SpectrumItem)
                {
                    // In a multi-selection the name comes from the first cell's parent group, and
                    // only when that cell holds a spectrum.
                    initialFileName = ((SpectrumItem)groupSpectra).Parent.GroupName;
                }

                // populate list
                foreach (Cell cell in paramCells)
                {
                    // Only cells holding spectra are collected, so selected groups are skipped
                    // here; several cells from one row add the same spectrum once per cell.
                    if (cell.Record.DataItem is SpectrumItem temp)
                    {
                        spectra.Add(temp);
                    }
                }
            }

            // Launch report save window
            ERR err = RecordHandler.SaveReportDialog(new ERR(false), initialFileName);

            // Save report
            if (!err.IsAnError) ReportGenerator.PdfMultiReport(spectra, RecordHandler.LastSaveFilePath);
        }
        /// <summary>
        /// Uses the same multi-select grid check as CanSaveFile, without that method's own
        /// empty-selection test.
        /// </summary>
        private bool CanGenerateReport(object o)
        {
            return _canExecuteFunctions.CanMultiSelectGridExecute(o, false);
        }
        #endregion 

        #region PROPERTYCHANGEDEVENTHANDLER

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; a null name tells bindings that every
        /// property changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
