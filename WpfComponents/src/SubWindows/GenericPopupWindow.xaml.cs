namespace WpfComponents.SubWindows
{
    /// <summary>
    /// Interaction logic for GenericPopupWindow.xaml: an empty window whose owner puts a control
    /// into Content.
    /// </summary>
    public partial class GenericPopupWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// The view model becomes the DataContext of the window and of the control it shows.
        /// </summary>
        public GenericPopupWindow(object viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
