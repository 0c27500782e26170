namespace WpfComponents.SubWindows
{
    /// <summary>
    /// Interaction logic for LineScan.xaml; its DataContext is the line control view model.
    /// </summary>
    public partial class LineScan : MahApps.Metro.Controls.MetroWindow
    {
        public LineScan()
        {
            InitializeComponent();
        }
    }
}
