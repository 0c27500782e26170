namespace WpfComponents.SubWindows
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml; its DataContext is the HelpViewModel.
    /// </summary>
    public partial class AboutWindow : MahApps.Metro.Controls.MetroWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
