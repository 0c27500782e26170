namespace WpfComponents.SubWindows
{
    /// <summary>
    /// Interaction logic for SpectralInfoWindow.xaml; its DataContext is the application view model.
    /// </summary>
    public partial class SpectralInfoWindow : MahApps.Metro.Controls.MetroWindow
    {
        public SpectralInfoWindow()
        {
            InitializeComponent();
        }
    }
}
