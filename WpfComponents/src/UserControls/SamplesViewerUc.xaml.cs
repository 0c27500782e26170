/*
 * Shows samples in a chart and an Infragistics XamDataGrid inside a dock pane, exposing both
 * through properties. The overload taking a data context runs the parameterless constructor first,
 * so the XAML is loaded before DataContext is set. Right-clicking a record marks it selected and
 * active, and the pane's options menu is emptied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DockManager.Events;
using WpfComponents.BaseWpfControls;

namespace WpfComponents.UserControls
{
    /// <summary>
    /// Interaction logic for SamplesViewerUc.xaml
    /// </summary>
    public partial class SamplesViewerUc
    {
        public SamplesViewerUc() 
        {
            InitializeComponent();
            Resources = Application.Current.Resources;
            DataChart = SamplesViewerUc_SamplesDataChart;
            DataGrid = SamplesViewerUc_SamplesDataGrid;
        }
        public DataChartsUc DataChart { get; }
        public XamDataGrid DataGrid { get; }

        public SamplesViewerUc(object dataContext) : this()
        {
            DataContext = dataContext;
        }

        private void DataRecordPresenter_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any sender that is not a DataRecordPresenter is ignored.
            var rp = sender as DataRecordPresenter;
            if (rp != null)
            {
                rp.Record.IsSelected = true;
                rp.Record.IsActive = true;
            }
        }

        #region UIElement Event Handlers
        private void ContentPane_OnOptionsMenuOpening(object sender, PaneOptionsMenuOpeningEventArgs e)
        {
            e.Items.Clear();
        }
        #endregion
    }
}
