/*
 * Builds the viewer from its markup, then points its resources at the running application's
 * dictionary.
 */
using System.Windows;
using System.Windows.Controls;


namespace WpfComponents.UserControls.OperatingProcedures
{
    public partial class OperatingProcedureViewerUc : UserControl
    {
        public OperatingProcedureViewerUc()
        {
            InitializeComponent();
            // Placed after InitializeComponent, so this replaces any dictionary the markup loaded
            // for the control.
            Resources = Application.Current.Resources;
        }
    }
}
