/*
 * Shows acquisition groups in a chart and an Infragistics XamDataGrid inside a dock pane, and
 * exposes both controls through properties for other code. The constructor loads the XAML, shares
 * the application's resources, then calls Update, which fetches the acquisition layouts and hands
 * them to UpdateAcquisitionDataGridLayout. That method detaches the grid's data, resets its
 * layouts and settings, adds the supplied layouts, and finally rebinds the grid to
 * SpectrumVm.Groups on the inherited DataContext.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DockManager.Events;
using Torratra.DataTypes;
using Torratra.Helpers;
using WpfComponents.BaseWpfControls;

namespace WpfComponents.UserControls
{
    /// <summary>
    /// Interaction logic for AcquisitionViewerUc.xaml
    /// </summary>
    public partial class AcquisitionViewerUc
    {
        public AcquisitionViewerUc()
        {
            InitializeComponent();
            // Points the control's resource dictionary at the application-wide one, so resource
            // lookups from this control resolve against it.
            Resources = Application.Current.Resources;
            // The named XAML elements exist only after InitializeComponent, so these assignments
            // must follow it.
            DataChart = AcquisitionsDataChart;
            DataGrid = AcquisitionsDataGrid;
            // Builds the grid layout once at construction; later calls to Update rebuild it the
            // same way.
            Update();
        }

        public void Update()
        {
            UpdateAcquisitionDataGridLayout(XamDataGridLayouts.GetAcquisitionDataGridLayouts());
        }

        public DataChartsUc DataChart { get; }
        public XamDataGrid DataGrid { get; }

        #region UI Event Handlers
        private void ContentPane_OnOptionsMenuOpening(object sender, PaneOptionsMenuOpeningEventArgs e)
        {
            // Removing every item leaves the pane's options menu empty.
            e.Items.Clear();
        }
        #endregion

        public void UpdateAcquisitionDataGridLayout(ObservableCollection<FieldLayout> newLayouts)
        {
            // Detaches the data before the field layouts are cleared and replaced; the binding set
            // at the end reattaches it.
            AcquisitionsDataGrid.DataSource = null;
            AcquisitionsDataGrid.FieldLayouts.Clear();
            AcquisitionsDataGrid.GroupByAreaLocation = GroupByAreaLocation.BelowDataArea;
            AcquisitionsDataGrid.SelectedDataItemsScope = SelectedDataItemsScope.RecordsOnly;
            AcquisitionsDataGrid.AutoFit = true;
            AcquisitionsDataGrid.Theme = "Office2013";
            AcquisitionsDataGrid.CellContainerGenerationMode = CellContainerGenerationMode.Virtualize;
            // Edits reach the data item as each cell value changes, a click enters edit mode where
            // the field allows it, and expandable child records are always expanded.
            AcquisitionsDataGrid.FieldSettings = new FieldSettings
            {
                DataItemUpdateTrigger = DataItemUpdateTrigger.OnCellValueChange,
                CellClickAction = CellClickAction.EnterEditModeIfAllowed,
                ExpandableFieldRecordExpansionMode = ExpandableFieldRecordExpansionMode.ExpandAlways
            };
            // With AutoGenerateFields off, only fields defined in the supplied layouts appear as
            // columns.
            AcquisitionsDataGrid.FieldLayoutSettings = new FieldLayoutSettings
            {
                AutoFitMode = AutoFitMode.Always,
                AutoGenerateFields = false,
                ExpansionIndicatorDisplayMode = ExpansionIndicatorDisplayMode.CheckOnExpand,
                HeaderPrefixAreaDisplayMode = HeaderPrefixAreaDisplayMode.None
            };

            // Layouts are added in the order the collection gives them.
            foreach (FieldLayout field in newLayouts)
            {
                AcquisitionsDataGrid.FieldLayouts.Add(field);
            }

            AcquisitionsDataGrid.FieldLayoutSettings.AutoArrangeCells = AutoArrangeCells.LeftToRight;

            // The path is resolved against the control's DataContext, so the grid has no rows
            // until a DataContext exposing SpectrumVm.Groups is present.
            AcquisitionsDataGrid.SetBinding(DataPresenterBase.DataSourceProperty, new Binding("SpectrumVm.Groups"));

            // Forces a synchronous layout pass so the new layouts are measured immediately.
            AcquisitionsDataGrid.UpdateLayout();
        }

        private void DataRecordPresenter_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Empty because used to be to activate recordpresenter, but causes problems (SWB-3916)
        }
    }
}
