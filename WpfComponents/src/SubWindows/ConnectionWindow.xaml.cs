namespace WpfComponents.SubWindows
{
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml; its DataContext is the application view model,
    /// and ComListComboBox is the box its connection view model refreshes.
    /// </summary>
    public partial class ConnectionWindow : MahApps.Metro.Controls.MetroWindow
    {
        public ConnectionWindow()
        {
            InitializeComponent();
        }
    }
}
