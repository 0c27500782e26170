/*
 * Backs the library screens in compliance mode. The constructor builds the viewer and manager
 * controls bound to itself and sets up the viewer's chart with overlay forced on and the normalize
 * and overlay boxes hidden. Overlay redraws are routed to UpdateChart. Grid and right-click
 * selection update the current samples and redraw the chart. Libraries load from the singleton
 * controller's library controller. New, edit, close and save switch the main area between
 * "LibraryEdit" and "LibrarySelect" around the base-class operations.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Controllers;
using GalaSoft.MvvmLight.Ioc;
using Torratra.Helpers;
using Torratra.ViewModels.Manager;
using Infragistics.Windows.DataPresenter;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using WpfComponents;
using WpfComponents.UserControls.Libraries;
using Torratra.Records;

namespace Torratra.ViewModels
{
    /// <summary>
    /// Controls the material library properties in Compliance
    /// </summary>
    public class LibraryManagerViewModel : LibraryViewModelBase
    {
        public RelayCommand<object> SelectedLibrarySamplesChangedCommand { get; set; }
        public RelayCommand<object> RightClickSelectionChangedCommand { get; set; }

        /// <summary>
        /// MvvmLight's SimpleIoc uses this parameterless constructor, which leaves the controls,
        /// chart and commands unset.
        /// </summary>
        [PreferredConstructor]
        public LibraryManagerViewModel()
        {
        }

        public LibraryManagerViewModel(MessageWindows messageWindows, MvvmDialogs.IDialogService dialogService) : base(messageWindows, dialogService)
        {
            var viewerUc = new LibraryViewerUc
            {
                DataContext = this
            };

            ManagerUc = new LibraryManagerUc { DataContext = this };

            BaselineData = false;
          
            LibrarySampleDataChart = viewerUc.DataChart;
            // Overlay is always on and its box hidden, so every selected sample is drawn together.
            LibrarySampleDataChart.ViewModel.NormalizeCheckbox.Visible = false;
            LibrarySampleDataChart.ViewModel.OverlayCheckbox.Visible = false;
            LibrarySampleDataChart.ViewModel.OverlayCheckbox.CheckBoxDecorator.IsChecked = true;
            LibrarySampleDataChart.ViewModel.OverlayFunc = UpdateChart;


            SelectedLibrarySamplesChangedCommand = new RelayCommand<object>(SelectedLibrarySamplesChanged);
            RightClickSelectionChangedCommand = new RelayCommand<object>(RightClickSelectionChanged);

            LibrarySampleDataGrid = viewerUc.DataGrid;
            ViewerUc = viewerUc;
        }

        /// <summary>
        /// Every call reads through ComplianceController.Singleton() at that moment.
        /// </summary>
        protected override ILibraryController Controller => ComplianceController.Singleton().LibraryController;

        #region Commands

        /// <summary>
        /// A null parameter leaves the selection as it was but still refreshes
        /// DeleteSelectedEnabled. When the converted list is empty, _currentSample keeps its
        /// previous value.
        /// </summary>
        private void SelectedLibrarySamplesChanged(object param)
        {
            if (param != null)
            {
                _currentSamples = ConvertViewItems.SelectedLibrarySampleConverter(param);
                if (_currentSamples.Any())
                {
                    _currentSample = _currentSamples.First();
                }

                UpdateChart();
            }

            OnNamedPropertyChanged("DeleteSelectedEnabled");
        }

        private void RightClickSelectionChanged(object param)
        {
            // The earlier selection is dropped even when the parameter is null, leaving the list
            // empty.
            _currentSamples.Clear();
            if (param != null)
            {
                _currentSample = param as LibrarySample;
                _currentSamples.Add(_currentSample);

                UpdateChart();
            }

            OnNamedPropertyChanged("DeleteSelectedEnabled");
        }
        #endregion

        public override void InitiateData()
        {
            ClearData();
            // ClearData runs first, so Libraries ends up holding only what LoadAll returned.
            var libraries = Controller.LoadAll();

            DataGridLibraries = new ObservableCollection<LibraryAdapter>(libraries);

            if (libraries != null && libraries.Any())
            {
                foreach (var library in libraries)
                {
                    Libraries.Add(library);
                }
            }
        }

        public override void SetActiveToFirst()
        {
            UnselectAll();
            // Requires at least one record in the grid.
            LibrarySampleDataGrid.Records[0].IsActive = true;
            LibrarySampleDataGrid.Focus();
        }

        public override void SetActiveToId(Guid id)
        {
            UnselectAll();
            // The cast assumes each grid record is a DataRecord wrapping a LibrarySample. When no
            // sample id matches, no record is made active but the grid still takes focus.
            var records = LibrarySampleDataGrid.Records.Cast<Record>().Where(x => ((x as DataRecord).DataItem as LibrarySample).SampleId == id).ToList();
            if (records != null && records.Count > 0)
            {
                records.First().IsActive = true;
            }
            LibrarySampleDataGrid.Focus();
        }

        public void UnselectAll()
        {
            foreach (var v in LibrarySampleDataGrid.Records)
            {
                v.IsActive = false;
            }
        }

        internal override void NewLibrary(object param)
        {
            base.NewLibrary(param);
            MainWpfManager.Instance.MainArea.SetControl("LibraryEdit");
        }

        protected override void EditViewLibrary(object param)
        {
            // Nothing happens, and the view stays put, while editing is not enabled.
            if (EditViewLibraryEnabled)
            {
                base.EditViewLibrary(param);
                MainWpfManager.Instance.MainArea.SetControl("LibraryEdit");
            }

        }

        protected override void Close(object param)
        {
            MainWpfManager.Instance.MainArea.SetControl("LibrarySelect");
        }

        protected override void SaveCurrentLibrary(object param)
        {
            // The view returns to "LibrarySelect" only when SaveCurrentLib reports success, so a
            // failed save keeps the editor open.
            if (SaveCurrentLib())
            {
                MainWpfManager.Instance.MainArea.SetControl("LibrarySelect");
            }
        }
    }
}
