using System.Windows.Controls;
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
    }
}
