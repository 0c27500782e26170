using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using WpfComponents.BaseWpfControls;

namespace WpfComponents.UserControls.Libraries
{
    /// <summary>
    /// Interaction logic for TrainingSetViewerUc.xaml: the samples of the current training set; its DataContext is the
    /// training set manager view model.
    /// </summary>
    public partial class TrainingSetViewerUc : UserControl
    {
        public TrainingSetViewerUc()
        {
            InitializeComponent();
            DataChart = TrainingSetViewerUc_DataChart;
            DataGrid = TrainingSetViewerUc_SamplesDataGrid;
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
