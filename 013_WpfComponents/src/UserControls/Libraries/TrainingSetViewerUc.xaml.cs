using System.Windows.Controls;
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
    }
}
