namespace WpfComponents.UserControls.OperatingProcedures
{
    /// <summary>
    /// Interaction logic for AcquisitionMethodUserControl.xaml
    /// </summary>
    public partial class AcquisitionMethodUserControl
    {
        public AcquisitionMethodUserControl()
        {
            // Builds the five checkboxes declared in the XAML; named fields are null before this
            // call.
            InitializeComponent();
        }
    }
}
