using System.Windows.Controls;

namespace WpfComponents.UserControls.Login
{
    /// <summary>
    /// Interaction logic for LoginUC.xaml: the user name and password fields of a credential view
    /// model, which is its DataContext.
    /// </summary>
    public partial class LoginUC : UserControl
    {
        public LoginUC()
        {
            InitializeComponent();
        }
    }
}
