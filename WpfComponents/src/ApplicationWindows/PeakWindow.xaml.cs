/*
 * Code-behind for the main window. It rebuilds the column layouts of three Infragistics data grids
 * on request, hands its chart controls to chart view-models, and logs exceptions that reach the
 * application unhandled. Each Update…Layout method follows the same order: drop the data source,
 * clear the old layouts, apply grid-wide settings, add the caller's layouts, then bind the data
 * source again by path. The device and local library grids bind through the window's DataContext,
 * while the library contents grid binds to the local grid's active record.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using Infragistics.Controls.Charts;
using Infragistics.Windows.DataPresenter;

using MahApps.Metro.Controls;

using Torratra.Common;

using WpfComponents.BaseWpfDecorators;
using WpfComponents.UserControls;

namespace WpfComponents.ApplicationWindows
{
    /// <summary>
    ///     Interaction logic for PeakWindow.xaml
    /// </summary>
    public partial class PeakWindow : MetroWindow
    {
        #region Private Members

        /// <summary>
        /// Source name passed with every exception that the two handlers below write.
        /// </summary>
        private readonly String _logger = "WpfComponents.ApplicationWindows.PeakWindow";

        #endregion

        #region Public Methods

        public PeakWindow()
        {
            InitializeComponent();

            // Both handlers are attached once per window instance, and this class does not detach
            // them.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }

        /// <summary>
        /// Unlike the other two grids, this one allows only single-record selection, and a cell
        /// click selects the cell rather than entering edit mode. If newLayouts is null, the
        /// foreach throws after the grid has already been cleared and unbound.
        /// </summary>
        public void UpdateDeviceLibraryDataGridLayout(ObservableCollection<FieldLayout> newLayouts)
        {
            // The source is cleared first and restored only by the SetBinding call at the end, so
            // the grid has no records while its layouts are swapped.
            DeviceLibraryDataGrid.DataSource = null;
            DeviceLibraryDataGrid.FieldLayouts.Clear();
            DeviceLibraryDataGrid.GroupByAreaLocation = GroupByAreaLocation.None;
            DeviceLibraryDataGrid.SelectedDataItemsScope = SelectedDataItemsScope.RecordsOnly;
            DeviceLibraryDataGrid.AutoFit = true;
            DeviceLibraryDataGrid.Theme = "Office2013";
            DeviceLibraryDataGrid.CellContainerGenerationMode = CellContainerGenerationMode.Virtualize;
            DeviceLibraryDataGrid.FieldSettings = new FieldSettings
            {
                DataItemUpdateTrigger = DataItemUpdateTrigger.OnExplicitAction,
                CellClickAction = CellClickAction.SelectCell,
                ExpandableFieldRecordExpansionMode = ExpandableFieldRecordExpansionMode.UserControlled
            };

            // AutoGenerateFields is off, so only the fields defined in the caller's layouts
            // appear.
            DeviceLibraryDataGrid.FieldLayoutSettings = new FieldLayoutSettings
            {
                SelectionTypeRecord = Infragistics.Windows.Controls.SelectionType.Single,
                AutoFitMode = AutoFitMode.OnlyWithVisibleDefaultFieldLayout,
                AutoGenerateFields = false,
                ExpansionIndicatorDisplayMode = ExpansionIndicatorDisplayMode.CheckOnExpand,
                HeaderPrefixAreaDisplayMode = HeaderPrefixAreaDisplayMode.None
            };

            foreach (var l in newLayouts)
            {
                DeviceLibraryDataGrid.FieldLayouts.Add(l);
            }
            
            // Set on the FieldLayoutSettings instance assigned above; assigning a new
            // FieldLayoutSettings after this line would discard it.
            DeviceLibraryDataGrid.FieldLayoutSettings.AutoArrangeCells = AutoArrangeCells.LeftToRight;
            // The binding has no Source, so the path resolves against the window's DataContext. It
            // also replaces the null assigned at the start.
            DeviceLibraryDataGrid.SetBinding(DataPresenterBase.DataSourceProperty, new Binding("LibraryVm.Groups"));
            // Forces a layout pass now rather than waiting for the next dispatcher cycle.
            DeviceLibraryDataGrid.UpdateLayout();
        }

        public void UpdateLocalLibraryDataGridLayout(ObservableCollection<FieldLayout> newLayouts)
        {
            LocalLibraryDataGrid.DataSource = null;
            LocalLibraryDataGrid.FieldLayouts.Clear();
            LocalLibraryDataGrid.GroupByAreaLocation = GroupByAreaLocation.None;
            LocalLibraryDataGrid.SelectedDataItemsScope = SelectedDataItemsScope.RecordsOnly;
            LocalLibraryDataGrid.AutoFit = true;
            LocalLibraryDataGrid.Theme = "Office2013";
            LocalLibraryDataGrid.CellContainerGenerationMode = CellContainerGenerationMode.Virtualize;
            LocalLibraryDataGrid.FieldSettings = new FieldSettings
            {
                DataItemUpdateTrigger = DataItemUpdateTrigger.OnExplicitAction,
                CellClickAction = CellClickAction.EnterEditModeIfAllowed,
                ExpandableFieldRecordExpansionMode = ExpandableFieldRecordExpansionMode.UserControlled
            };
            
            foreach (var l in newLayouts)
            {
                LocalLibraryDataGrid.FieldLayouts.Add(l);
            }

            // Here the settings object is replaced after the layouts are added, and no record
            // selection type is set.
            LocalLibraryDataGrid.FieldLayoutSettings = new FieldLayoutSettings
            {

                AutoFitMode = AutoFitMode.OnlyWithVisibleDefaultFieldLayout,
                AutoGenerateFields = false,
                ExpansionIndicatorDisplayMode = ExpansionIndicatorDisplayMode.CheckOnExpand,
                HeaderPrefixAreaDisplayMode = HeaderPrefixAreaDisplayMode.None
            };

            LocalLibraryDataGrid.FieldLayoutSettings.AutoArrangeCells = AutoArrangeCells.LeftToRight;
            LocalLibraryDataGrid.SetBinding(DataPresenterBase.DataSourceProperty, new Binding("LocalLibraryVm.Groups"));
            LocalLibraryDataGrid.UpdateLayout();
        }

        public void UpdateLibraryContentsDataGridLayout(ObservableCollection<FieldLayout> newLayouts)
        {
            LibTabLowerDataGrid.DataSource = null;
            LibTabLowerDataGrid.FieldLayouts.Clear();
            LibTabLowerDataGrid.GroupByAreaLocation = GroupByAreaLocation.None;
            LibTabLowerDataGrid.SelectedDataItemsScope = SelectedDataItemsScope.RecordsOnly;
            LibTabLowerDataGrid.AutoFit = true;
            LibTabLowerDataGrid.Theme = "Office2013";
            LibTabLowerDataGrid.CellContainerGenerationMode = CellContainerGenerationMode.Virtualize;
            LibTabLowerDataGrid.FieldSettings = new FieldSettings
            {
                DataItemUpdateTrigger = DataItemUpdateTrigger.OnExplicitAction,
                CellClickAction = CellClickAction.EnterEditModeIfAllowed,
                ExpandableFieldRecordExpansionMode = ExpandableFieldRecordExpansionMode.UserControlled
            };

            LibTabLowerDataGrid.FieldLayoutSettings = new FieldLayoutSettings
            {
                AutoFitMode = AutoFitMode.OnlyWithVisibleDefaultFieldLayout,
                AutoGenerateFields = false,
                ExpansionIndicatorDisplayMode = ExpansionIndicatorDisplayMode.CheckOnExpand,
                HeaderPrefixAreaDisplayMode = HeaderPrefixAreaDisplayMode.None
            };

            foreach (var l in newLayouts)
            {
                LibTabLowerDataGrid.FieldLayouts.Add(l);
            }

            LibTabLowerDataGrid.FieldLayoutSettings.AutoArrangeCells = AutoArrangeCells.LeftToRight;
            // The source is the local grid itself, so each change of its ActiveDataItem
            // re-evaluates the path and shows that record's Spectra. With no active record, the
            // path yields nothing to show.
            LibTabLowerDataGrid.SetBinding(DataPresenterBase.DataSourceProperty, new Binding("ActiveDataItem.Spectra")
            {
                Source = LocalLibraryDataGrid
            });
            LibTabLowerDataGrid.UpdateLayout();
        }

        /// <summary>
        /// Assigns this window's library chart control and its legend to the given DataCharts
        /// object. A null argument throws NullReferenceException.
        /// </summary>
        public void SetCharts(DataCharts library)
        {
            library.Chart = LibraryDataChart;
            library.ChartLegend = LibraryChartLegend;
        }

        /// <summary>
        /// Returns the existing view-model behind the chart in the acquisition viewer control
        /// rather than a new one, so callers share it with that control.
        /// </summary>
        public DataCharts GetAcquisitionChart()
        {
            return AcquisitionViewerUc.AcquisitionsDataChart.ViewModel;
        }

        #endregion

        #region UnhandledExceptionEvents

        /// <summary>
        /// Marking the exception handled stops WPF from shutting the application down, so the UI
        /// thread keeps running after the error is logged.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            SystemLogger.Exception(_logger, "DispatcherUnhandledException", e.Exception);
        }

        /// <summary>
        /// This event only logs and cannot prevent termination. If ExceptionObject is not an
        /// Exception, the cast passes null to the logger.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            SystemLogger.Exception(_logger, "UnhandledException", e.ExceptionObject as Exception);
        }

        #endregion
    }
}
