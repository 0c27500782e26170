namespace WpfComponents.SubWindows
{
    /// <summary>
    /// Interaction logic for RenameWindow.xaml; its DataContext is the application view model, and
    /// RenameTextBox is the box its rename view model focuses.
    /// </summary>
    public partial class RenameWindow : MahApps.Metro.Controls.MetroWindow
    {
        public RenameWindow()
        {
            InitializeComponent();
        }
    }
}
