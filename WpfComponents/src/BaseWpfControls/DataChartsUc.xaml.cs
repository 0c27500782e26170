/*
 * Hosts an Infragistics chart and legend, and after InitializeComponent has built them passes both
 * to a DataCharts object that becomes the control's data context.
 */
using Infragistics.Controls.Charts;
using System.Windows.Controls;
using WpfComponents.BaseWpfDecorators;

namespace WpfComponents.BaseWpfControls
{
    /// <summary>
    /// Interaction logic for DataChartsUc.xaml
    /// </summary>
    public partial class DataChartsUc : UserControl
    {
        public DataCharts ViewModel { get; }

        public DataChartsUc()
        {
            InitializeComponent();
            ViewModel = new DataCharts(Chart, Legend);
            DataContext = ViewModel;
        }
    }
}
