using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using WpfComponents.BaseWpfControls;

namespace WpfComponents.UserControls.Libraries
{
    /// <summary>
    /// Interaction logic for LibraryViewerUc.xaml: the samples of the current library; its DataContext is the
    /// library manager view model.
    /// </summary>
    public partial class LibraryViewerUc : UserControl
    {
        public LibraryViewerUc()
        {
            InitializeComponent();
            DataChart = LibraryViewerUc_DataChart;
            DataGrid = LibraryViewerUc_SamplesDataGrid;
        }

        public DataChartsUc DataChart { get; }
        public XamDataGrid DataGrid { get; }

        /// <summary>
        /// Right-clicking a row selects it and makes it active, so the right-click command gets
        /// that sample.
        /// </summary>
        private void DataRecordPresenter_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var record = sender as DataRecordPresenter;
            if (record != null)
            {
                record.Record.IsSelected = true;
                record.Record.IsActive = true;
            }
        }
    }
}
