/*
 * Manages training set libraries on top of LibraryViewModelBase. It builds the viewer and manager
 * controls bound to itself. It sets up the sample chart so overlay stays on and redraws go through
 * UpdateChart, and it wires the list-view and right-click selection commands. Before a save,
 * PreSaveSteps needs at least MinLibraryCount samples and a passing p-value model from
 * TrainingSetsController, and it stores that model on the library. New, edit, close and save
 * switch the main area between the "ModelEdit" and "ModelSelect" controls. Deleting a set is
 * refused while it holds level one or level two id strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.Helpers;
using Infragistics.Windows.DataPresenter;
using MvvmDialogs;
using WpfComponents;
using GalaSoft.MvvmLight.Ioc;
using Torratra.ViewModels.Manager;
using WpfComponents.UserControls.Libraries;
using System.Collections.ObjectModel;
using WpfComponents.WpfStrings;

namespace Torratra.ViewModels
{

    public class TrainingSetManagerViewModel : LibraryViewModelBase
    {
        /// <summary>
        /// SimpleIoc resolves this parameterless constructor. It leaves the controls, chart, grid
        /// and commands unset.
        /// </summary>
        [PreferredConstructor]
        public TrainingSetManagerViewModel() { }

        public TrainingSetManagerViewModel(MessageWindows messageWindows, IDialogService dialogService)
            : base(messageWindows, dialogService)
        {
            // The viewer control is kept only as a local. Its DataChart and DataGrid become the
            // chart and grid used by the selection and activation methods.
            var tsViewerUc = new TrainingSetViewerUc { DataContext = this };
            ManagerUc = new TrainingSetManagerUc { DataContext = this };
            
            LibrarySampleDataChart = tsViewerUc.DataChart;
            LibrarySampleDataChart.ViewModel.NormalizeCheckbox.Visible = false;
            LibrarySampleDataChart.ViewModel.OverlayCheckbox.Visible = false;
            // The overlay checkbox is hidden but checked, so the user cannot turn overlay off from
            // this chart. OverlayFunc sends redraws to UpdateChart.
            LibrarySampleDataChart.ViewModel.OverlayCheckbox.CheckBoxDecorator.IsChecked = true;
            LibrarySampleDataChart.ViewModel.OverlayFunc = UpdateChart;
            
            LibrarySampleDataGrid = tsViewerUc.DataGrid;
            ViewerUc = tsViewerUc;
            SelectedSamplesTSChangedCommand = new RelayCommand<object>(SelectedSamplesChanged);
            RightClickSelectionChangedCommand = new RelayCommand<object>(RightClickSelectionChanged);
            // PreSaveSteps reads this minimum. A library with 5 samples is rejected with the
            // min-range message, while one with 6 goes on to model generation.
            MinLibraryCount = 6;
        }

        // sets both _currentSamples and _currentSample from the list view
        private void SelectedSamplesChanged(object param)
        {
            // A null parameter leaves the current selection as it is, but DeleteSelectedEnabled is
            // still re-notified.
            if (param != null)
            {
                _currentSamples = ConvertViewItems.SelectedLibrarySampleConverter(param);
                // On an empty selection, _currentSamples becomes empty while _currentSample keeps
                // its previous value.
                if ( _currentSamples.Any() )
                {
                    _currentSample = _currentSamples.First();
                }
                UpdateChart();
            }
            OnNamedPropertyChanged("DeleteSelectedEnabled");  
        }

        // sets both _currentSamples and _currentSample from the right click 
        private void RightClickSelectionChanged(object param)
        {
            // The list is cleared before the null check, so a null right click empties the
            // selection but leaves _currentSample unchanged.
            _currentSamples.Clear();
            if (param != null)
            {
                _currentSample = (param as LibrarySample);
                _currentSamples.Add(_currentSample);    
                UpdateChart();
            }
            OnNamedPropertyChanged("DeleteSelectedEnabled");  
        }

        protected override bool PreSaveSteps()
        {
            // This returns true only when the library has enough samples and model generation
            // passes. Each failure path shows a message and returns false.
            var process = false;
            if (CurrentLibrary.Library.Samples.Count >= MinLibraryCount)
            {
                var result = TrainingSetController.GeneratePValueModel(CurrentLibrary.Library);
                if (result.Pass)
                {
                    // The generated model changes the library, so it is marked dirty and its JSON
                    // model is replaced.
                    IsDirty = true;
                    CurrentLibrary.Library.TrainingSetModel = result.JsonModel;
                    process = true;
                }
                else
                {
                    MessageWindows.CymenexMessageOkay(WpfComponents.WpfStrings.WpfDialogStrings.ModelGenerationFailed, String.Format(WpfComponents.WpfStrings.WpfDialogStrings.ModelGenerationFailureMessage, result.ErrorMessage), "");
                }
            }
            else
            {
                MessageWindows.CymenexMessageOkay(WpfComponents.WpfStrings.WpfDialogStrings.ModelGenerationFailed, WpfComponents.WpfStrings.WpfDialogStrings.ModelGenerationFailureMinRange, "");
            }
            return process;
        }

        protected override ILibraryController Controller
        {
            // The controller is fetched from the ComplianceController singleton on every access.
            get { return ComplianceController.Singleton().TrainingSetsController; }
        }

        public TrainingSetsController TrainingSetController
        {
            // The `as` cast makes this null if the controller is not a TrainingSetsController.
            get { return Controller as TrainingSetsController; }
        }

        protected override EventAction CreatedAction => EventAction.Information_TrainingLibraryCreated;

        protected override EventAction UpdatedAction => EventAction.Information_TrainingLibraryUpdated;

        public override void InitiateData()
        {
            ClearData();
            // calls the controller to retrieve all of the Training Sets from the Database
            var trainingSets = Controller.LoadAll();
            // The grid collection and Libraries are filled with the same LibraryAdapter instances.
            DataGridLibraries = new ObservableCollection<LibraryAdapter>(trainingSets);
            if (trainingSets != null && trainingSets.Any())
            {
                foreach (var ts in trainingSets)
                {
                    Libraries.Add(ts);
                }
            }
        }
        public RelayCommand<object> SelectedSamplesTSChangedCommand { get; private set; }
        public RelayCommand<object> RightClickSelectionChangedCommand { get; private set; }
        // flyouts and popups that stop function flow

        protected override void FailedSaveMessage()
        {
            MessageWindows.CymenexMessageOkay(WpfComponents.WpfStrings.WpfDialogStrings.TrainingInvalidName, WpfComponents.WpfStrings.WpfDialogStrings.TrainingExists, "");
        }

        protected override bool DiscardChanges()
        {
            return MessageWindows.CymenexMessageOkayCancel(WpfComponents.WpfStrings.WpfDialogStrings.TrainingNotSaved, WpfComponents.WpfStrings.WpfDialogStrings.TrainingModifiedDiscardQuestion + "\n\n" + WpfComponents.WpfStrings.WpfDialogStrings.DiscardChanges, "");
        }

        protected override bool QuestionDelete(List<LibraryAdapter> libraryAdapters)
        {
            Boolean deleteStatus;
            // If every selected set has no level one and no level two id strings, the user is asked
            // to confirm; otherwise deletion is refused with a message and nothing is deleted.
            if (libraryAdapters.All(x => x.LevelOneIdStrings.Count == 0 && x.LevelTwoIdStrings.Count == 0))
            {
                // An empty selection also reaches this dialog, because All returns true for no
                // items.
                deleteStatus = MessageWindows.CymenexMessageOkayCancel(WpfComponents.WpfStrings.WpfDialogStrings.TraingingDelete, WpfComponents.WpfStrings.WpfDialogStrings.TrainingDeleteQuestion + "\n\n" + WpfComponents.WpfStrings.WpfDialogStrings.CanAffectOp, "");
            }
            else
            {
                // For example, if two sets are selected and one holds a single level-two id
                // string, nothing is deleted and the method returns false.
                MessageWindows.CymenexMessageOkay(WpfComponents.WpfStrings.WpfDialogStrings.TraingingDelete, ViewModelStrings.TRAININGSET_CANNOTDELETE_SIGNATURESPRESENT, "");
                deleteStatus = false;
            }
            return deleteStatus;
        }

        protected override bool DeleteSampleQuestion()
        {
            return MessageWindows.CymenexMessageOkayCancel(WpfComponents.WpfStrings.WpfDialogStrings.TrainingDeleteSample, WpfComponents.WpfStrings.WpfDialogStrings.TrainingDeleteSampleQuestion, "");
        }

        public override void SetActiveToFirst()
        {
            UnselectAll();
            // The grid must hold at least one record.
            LibrarySampleDataGrid.Records[0].IsActive = true;
            LibrarySampleDataGrid.Focus();
        }

        public override void SetActiveToId(Guid id)
        {
            UnselectAll();
            var records =
                LibrarySampleDataGrid.Records.Where(x => ((x as DataRecord).DataItem as LibrarySample).SampleId == id).ToList();
            if (records != null && records.Count > 0)
            {
                records.First().IsActive = true;
            }
            LibrarySampleDataGrid.Focus();
        }

        public void UnselectAll()
        {
            foreach (var record in LibrarySampleDataGrid.Records)
            {
                record.IsActive = false;
            }
        }

        internal override void NewLibrary(object param)
        {
            base.NewLibrary(param);
            // After the base class prepares the new library, the main area switches to the edit
            // control.
            MainWpfManager.Instance.MainArea.SetControl("ModelEdit");
        }

        protected override void EditViewLibrary(object param)
        {
            // While EditViewLibraryEnabled is false, nothing happens and the view does not change.
            if (EditViewLibraryEnabled)
            {
                base.EditViewLibrary(param);
                MainWpfManager.Instance.MainArea.SetControl("ModelEdit");
            }
        }

        protected override void Close(object param)
        {
            // Close only switches back to the selection control. It does not call base.Close.
            MainWpfManager.Instance.MainArea.SetControl("ModelSelect");
        }

        protected override void SaveCurrentLibrary(object param)
        {
            // When the save reports false, the current control stays in place.
            if (SaveCurrentLib())
            {
                MainWpfManager.Instance.MainArea.SetControl("ModelSelect");
            }
        }
    }
}
