using System.Collections.Generic;
using System.Windows.Controls;

namespace WpfComponents.UserControls.Info
{
    /// <summary>
    /// Interaction logic for SignaturesItemGrid.xaml: a grid of the given signatures.
    /// </summary>
    public partial class SignaturesItemGrid : UserControl
    {
        public SignaturesItemGrid(IEnumerable<object> signatures)
        {
            InitializeComponent();
            SignaturesItemGrid_DataGrid.DataSource = signatures;
        }
    }
}
