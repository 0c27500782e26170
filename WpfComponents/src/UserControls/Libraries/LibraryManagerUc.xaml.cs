using System.Windows.Controls;

namespace WpfComponents.UserControls.Libraries
{
    /// <summary>
    /// Interaction logic for LibraryManagerUc.xaml: the list of librarys; its DataContext is the library manager
    /// view model.
    /// </summary>
    public partial class LibraryManagerUc : UserControl
    {
        public LibraryManagerUc()
        {
            InitializeComponent();
        }
    }
}
